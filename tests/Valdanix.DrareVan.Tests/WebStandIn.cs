using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Valdanix.DrareVan.Themes;
using WebServicesStandIn;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    /// <summary>
    /// Shared test fixture: the web services stand-in on a fresh temp data folder, with the "WebServicesUrl" and
    /// "LicensingServicesUrl" settings (Valdanix.DrareVan.Themes.dll.config beside ThemeManager) pointed at it until Dispose.
    /// Test classes using it carry [Collection(WebStandIn.Collection)], so they run one after the other.
    /// </summary>
    public sealed class WebStandIn : IDisposable
    {
        public const string Collection = "WebStandIn";

        private readonly WebServicesServer _server = new WebServicesServer();
        private readonly string[] _previousUrls;

        public WebStandIn()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "WebStandIn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            BaseAddress = _server.Start(DataFolder);
            _previousUrls = SetSettings(ServicesUrls, BaseAddress, BaseAddress);
        }

        /// <summary>The data folder the server serves (file names: see stubs/WebServices/WebServicesServer.cs).</summary>
        public string DataFolder { get; }

        /// <summary>http://127.0.0.1:PORT/</summary>
        public string BaseAddress { get; }

        /// <summary>Writes a data file (e.g. "appstore.json", "maintenance/KEY.json", "files/tool.zip") and returns its full path.</summary>
        public string Write(string relativePath, string text)
        {
            return Write(relativePath, System.Text.Encoding.UTF8.GetBytes(text));
        }

        public string Write(string relativePath, byte[] bytes)
        {
            var path = Path.Combine(DataFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>The address of a file served from "files/" (for InstallerUrl, IconUrl, ChangeLogUrl).</summary>
        public string FileUrl(string name)
        {
            return BaseAddress + "files/" + name;
        }

        /// <summary>The bodies posted so far of one kind: "support", "activation", "trial", "deactivation".</summary>
        public string[] Posted(string kind)
        {
            var folder = Path.Combine(DataFolder, "posted");
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, kind + "-*.txt").OrderBy(f => f).Select(File.ReadAllText).ToArray()
                : new string[0];
        }

        public void Dispose()
        {
            SetSettings(ServicesUrls, _previousUrls);
            _server.Stop();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch
            {
            }
        }

        private static readonly string[] ServicesUrls = { "WebServicesUrl", "LicensingServicesUrl" };

        /// <summary>Sets settings in the appSettings of Valdanix.DrareVan.Themes.dll.config; returns their previous values.</summary>
        public static string[] SetSettings(string[] keys, params string[] values)
        {
            var path = typeof(ThemeManager).Assembly.Location + ".config";
            var document = XDocument.Load(path);
            var settings = keys
                .Select(key => document.Root.Element("appSettings").Elements("add").First(e => (string)e.Attribute("key") == key)).ToArray();
            var previous = settings.Select(setting => (string)setting.Attribute("value")).ToArray();
            for (var i = 0; i < settings.Length; i++)
            {
                settings[i].SetAttributeValue("value", values[i]);
            }
            var temp = path + "." + Guid.NewGuid().ToString("N");
            document.Save(temp);
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    File.Copy(temp, path, true);
                    break;
                }
                catch (IOException) when (attempt < 50)
                {
                    System.Threading.Thread.Sleep(20); // the code under test may be reading the settings on a background thread
                }
            }
            File.Delete(temp);
            return previous;
        }
    }

    [CollectionDefinition(WebStandIn.Collection)]
    public class WebStandInCollection
    {
    }
}
