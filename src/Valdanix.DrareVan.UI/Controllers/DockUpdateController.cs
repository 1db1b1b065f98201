/*
 * Checks whether the Dock build in the app store source differs from the running build, then
 * downloads its installer and runs it silently. The constructor reads the store entry once, calls
 * CheckForDockUpdates and derives IsUpdateCritical from that result, so both flags are computed at
 * construction. A caller then awaits DownloadDockUpdate and passes the path it returns to
 * InstallDockUpdate. The WebClient stays in a field so that a CancelDownloadEvent published over
 * Prism can cancel the download. Progress and cancellation go back to listeners only through the
 * event aggregator.
 */
using Valdanix.DrareVan.Data.Repositories;
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Models.DTO;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.Utils;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Valdanix.DrareVan.UI.Controllers
{
    public class DockUpdateController
    {
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Holds only the running assembly's version, which is one side of the comparison in
        /// CheckForDockUpdates.
        /// </summary>
        private DockModel _currentDock;
        /// <summary>
        /// Store entry for Dock; it stays null when the store source returns nothing, and then
        /// CheckForDockUpdates does nothing.
        /// </summary>
        private DockModel _latestDock;
        public DockModel LatestDock { get { return _latestDock; } }
        /// <summary>
        /// Shared by DownloadDockUpdate and CancelDownload; it is null until the first download
        /// starts and is replaced on each later download.
        /// </summary>
        WebClient _client;

        public bool DockUpdateAvailable { get; set; }
        public bool IsUpdateCritical { get; set; }
        public bool CriticalUpdateSkipped { get; set; }

        public DockUpdateController(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _currentDock = new DockModel();
            _currentDock.Version = AssemblyAttributeUtils.AssemblyVersion;

            var appSourceRepository = new AppSourceRepsitory();
            AppStoreSource appDetailFromStore = appSourceRepository.GetAppStoreSource();

            if (appDetailFromStore != null)
            {
                _latestDock = appDetailFromStore.Dock;
                CheckForDockUpdates();
                // A missing entry or flag text that doesn't parse gives false, so the update is
                // critical only when the flag reads true and the versions differ.
                Boolean.TryParse(_latestDock?.IsCriticalUpdate, out bool isCriticalUpdate);
                IsUpdateCritical = isCriticalUpdate && DockUpdateAvailable;
            }

            // Subscribed even when no store entry exists, so a cancel request still reaches any
            // download started later.
            _eventAggregator.GetEvent<CancelDownloadEvent>().Subscribe(CancelDownload);
        }

        private void CancelDownload()
        {
            _client?.CancelAsync();
        }

        /// <summary>
        /// Sets DockUpdateAvailable only when both versions parse and differ; it never resets the
        /// flag to false, and any exception is logged and leaves the flag as it was.
        /// </summary>
        public void CheckForDockUpdates()
        {
            try
            {
                if (_latestDock != null)
                {
                    Version latest = null;
                    Version current = null;

                    var isLatestParsed = Version.TryParse(_latestDock.Version, out latest);
                    var isCurrentParsed = Version.TryParse(_currentDock.Version, out current);

                    if (isLatestParsed && isCurrentParsed && current.CompareTo(latest) != 0 && current != Version.Parse("0.0.0.0"))
                    {
                        DockUpdateAvailable = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:7a75b6b18dd846b3b966c95c8699cca1\nUnexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Download the installer to a temp location
        /// </summary>
        /// <param name="installerUrl"> url of the file to download </param>
        /// <returns> the location of the downloaded installer </returns>
        public async Task<string> DownloadDockUpdate(string installerUrl)
        {
            // A new client is made for each download; this field is what CancelDownload cancels.
            _client = new WebClient();
            _client.Headers.Add("RevitVersion", DockConstant.CurrentRevitVersion);
            _client.Headers.Add("DockVersion", DockConstant.DockVersion);
            var tempLocation = InputOutputUtils.GetTemporaryPath();

            try
            {
                Directory.CreateDirectory(tempLocation);
                var fileName = Path.GetFileName(installerUrl);
                // The installer is saved in the temporary folder under the last segment of its
                // URL, so a URL ending in /Dock.msi gives <temp>\Dock.msi.
                var downloadPath = tempLocation + "\\" + fileName;

                _client.DownloadProgressChanged += OnDockDownloadProgressChanged;
                _client.DownloadFileCompleted += OnDownloadCompleted;

                try
                {
                    // GetProxy returns the target URI itself when no proxy applies. A different
                    // URI means a proxy is in use, so it is set explicitly with the user's default
                    // network credentials and without bypass for local addresses.
                    if (!Equals(WebRequest.DefaultWebProxy.GetProxy(new Uri(installerUrl)), new Uri(installerUrl)))
                    {
                        WebProxy webProxy = new WebProxy(WebRequest.DefaultWebProxy.GetProxy(new Uri(installerUrl)), false);
                        webProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                        _client.Proxy = webProxy;
                    }
                }
                catch
                { }

                // Proxy lookup errors are swallowed above, so the download still runs with the
                // client's default proxy. Cancellation or a network failure throws here; the catch
                // logs it and the method returns String.Empty, so callers must treat an empty
                // result as having no installer.
                await _client.DownloadFileTaskAsync(new Uri(installerUrl), downloadPath);
                return downloadPath;
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:2c281c4baca54456a53ab1b88e72379a\nUnexpected error occurred", ex);
            }
            finally
            {
                // Runs after success and after failure; the field still refers to this client
                // afterwards.
                _client.Dispose();
            }
            return String.Empty;
        }

        /// <summary>
        /// Install the downloaded update silently
        /// </summary>
        /// <param name="installerLocation"> the location of the installer to run </param>
        /// <returns> the exitCode of the process </returns>
        public int InstallDockUpdate(string installerLocation)
        {
            using Process process = new Process();
            // Runs msiexec with /i on the quoted installer path, /qn for no UI and /norestart. The
            // runas verb asks Windows for elevation and needs UseShellExecute to be true. The
            // calling thread blocks until msiexec exits, and the method returns msiexec's exit
            // code.
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = @"msiexec";
            process.StartInfo.Verb = "runas";
            process.StartInfo.Arguments = "/i \"" + installerLocation + "\" /norestart /qn";
            process.Start();
            process.WaitForExit();

            return process.ExitCode;
        }

        private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Only cancellation is reported here; other download failures show up through the
            // exception that DownloadDockUpdate logs.
            if (e.Cancelled)
            {
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(
                   new ErrorOccuredEventArgs
                   {
                       Message = MuiHelper.TranslateText("messageOperationCancelledByUser", "Operation cancelled by user"),
                   });
            }
        }

        private void OnDockDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // Forwards WebClient progress as a 0 to 100 percentage tagged with the product name
            // Dock, so listeners can tell this download from others.
            _eventAggregator.GetEvent<DownloadProgressChangedEvent>()
                .Publish(
                new Valdanix.DrareVan.Events.DownloadProgressChangedEventArgs
                {
                    Value = e.ProgressPercentage,
                    ProductName = "Dock",
                });
        }
    }
}
