// STAND-IN: the vendor's web services (catalogue, welcome data, news feed, licence agreement, product GUID map,
// maintenance dates, installer/icon files, support requests, activation reports, trial and deactivation).
// Not the vendor's server: a small HTTP server on 127.0.0.1 that serves what lies in a data folder and stores what is posted.
// Its licence endpoints (trial, deactivation) always refuse. The paths are those AppStoreSourceConstants and ThemeManager
// (007) build on the "WebServicesUrl" setting, plus the licensing paths 008 names (public/trials...).
//
// Data folder:
//   appstore.json                 GET public/appstore       the catalogue (AppStoreSource JSON)
//   welcome.json                  GET public/welcome        welcome data (JSON array of strings)
//   newsfeed.json                 GET public/newsfeed       news feed (JSON array of NewsfeedItemModel)
//   agreement.html                GET public/agreement      licence agreement; agreement-version.txt gives the X-Agreement-Version header
//   guidmap.json                  GET public/guidmap        product GUID map (gzip when asked)
//   maintenance/<code>.json       GET public/maintenance?codes[]=A&codes[]=B&cid=M   a JSON array of the objects of the codes asked
//   files/<name>                  GET files/<name>          installers, icons, changelogs
//   posted/support-*.txt          POST public/support       support requests, stored as posted
//   posted/activation-*.txt       POST public/trials/activation   activation reports, stored as posted
//   posted/trial-*.txt, posted/deactivation-*.txt   POST public/trials, public/trials/deactivation: stored, always refused
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebServicesStandIn
{
    public class WebServicesServer
    {
        #region Private Fields

        private const string Refused = "{\"success\":0,\"code\":\"\"}";
        private HttpListener _listener;
        private string _dataFolder;
        private int _postCount;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Starts serving the data folder on 127.0.0.1 and returns the base address (ends with "/").
        /// </summary>
        public string Start(string dataFolder, int port = 0)
        {
            _dataFolder = Path.GetFullPath(dataFolder);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            var baseAddress = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(baseAddress);
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "WebServicesStandIn" }.Start();
            return baseAddress;
        }

        public void Stop()
        {
            try
            {
                _listener?.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void Listen()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                var path = request.Url.AbsolutePath.Trim('/');
                var isPost = request.HttpMethod == "POST";
                switch (isPost ? "POST " + path : path)
                {
                    case "public/appstore": SendFile(context, "appstore.json"); break;
                    case "public/welcome": SendFile(context, "welcome.json"); break;
                    case "public/newsfeed": SendFile(context, "newsfeed.json"); break;
                    case "public/guidmap": SendFile(context, "guidmap.json"); break;
                    case "public/agreement":
                        var version = DataPath("agreement-version.txt");
                        if (File.Exists(version))
                        {
                            response.AddHeader("X-Agreement-Version", File.ReadAllText(version).Trim());
                        }
                        SendFile(context, "agreement.html");
                        break;
                    case "public/maintenance": SendMaintenanceDates(context); break;
                    case "POST public/support": Store(request, "support"); Send(response, 200, "OK"); break;
                    case "POST public/trials/activation": Store(request, "activation"); Send(response, 200, "{\"success\":1,\"code\":\"\"}"); break;
                    case "POST public/trials": Store(request, "trial"); Send(response, 200, Refused); break;
                    case "POST public/trials/deactivation": Store(request, "deactivation"); Send(response, 200, Refused); break;
                    default:
                        if (!isPost && path.StartsWith("files/", StringComparison.Ordinal))
                        {
                            SendFile(context, Path.Combine("files", Path.GetFileName(Uri.UnescapeDataString(path.Substring("files/".Length)))));
                        }
                        else
                        {
                            Send(response, 404, "Not found");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    Send(response, 500, ex.Message);
                }
                catch
                {
                }
            }
        }

        private void SendMaintenanceDates(HttpListenerContext context)
        {
            var codes = context.Request.Url.Query.TrimStart('?').Split('&')
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2 && Uri.UnescapeDataString(pair[0]) == "codes[]")
                .Select(pair => Uri.UnescapeDataString(pair[1]))
                .Distinct();
            var items = new List<string>();
            foreach (var code in codes)
            {
                var file = DataPath(Path.Combine("maintenance", Path.GetFileName(code) + ".json"));
                if (File.Exists(file))
                {
                    items.Add(File.ReadAllText(file).Trim());
                }
            }
            Send(context.Response, 200, "[" + string.Join(",", items) + "]");
        }

        private void SendFile(HttpListenerContext context, string relativePath)
        {
            var file = DataPath(relativePath);
            if (!File.Exists(file))
            {
                Send(context.Response, 404, "Not found");
                return;
            }

            var bytes = File.ReadAllBytes(file);
            var response = context.Response;
            response.ContentType = GetContentType(file);
            if ((context.Request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip"))
            {
                using (var zipped = new MemoryStream())
                {
                    using (var gzip = new GZipStream(zipped, CompressionMode.Compress))
                    {
                        gzip.Write(bytes, 0, bytes.Length);
                    }
                    bytes = zipped.ToArray();
                }
                response.AddHeader("Content-Encoding", "gzip");
            }
            response.StatusCode = 200;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private void Store(HttpListenerRequest request, string kind)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var folder = DataPath("posted");
            Directory.CreateDirectory(folder);
            var name = string.Format("{0}-{1:yyyyMMddHHmmssfff}-{2}.txt", kind, DateTime.UtcNow, Interlocked.Increment(ref _postCount));
            File.WriteAllText(Path.Combine(folder, name), body);
        }

        private static void Send(HttpListenerResponse response, int statusCode, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = statusCode;
            response.ContentType = text.StartsWith("{") || text.StartsWith("[") ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private string DataPath(string relativePath)
        {
            return Path.Combine(_dataFolder, relativePath);
        }

        private static string GetContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json": return "application/json; charset=utf-8";
                case ".html": return "text/html; charset=utf-8";
                case ".png": return "image/png";
                case ".txt": return "text/plain; charset=utf-8";
                default: return "application/octet-stream";
            }
        }

        #endregion Private Methods
    }

    public static class Program
    {
        /// <summary>
        /// mono WebServicesStandIn.exe &lt;dataFolder&gt; [port]
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono WebServicesStandIn.exe <dataFolder> [port]");
                Environment.Exit(2);
            }

            var server = new WebServicesServer();
            var baseAddress = server.Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("Web services stand-in serving " + args[0] + " at " + baseAddress);
            Console.WriteLine("Set WebServicesUrl=" + baseAddress + " in Valdanix.DrareVan.Themes.dll.config. Press Ctrl+C to stop.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
