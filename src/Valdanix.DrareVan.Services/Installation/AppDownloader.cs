/*
 * Downloads the installer files, and the icons, for the apps of one or more products into a
 * temporary folder, and returns the apps whose installers arrived. DownloadMultipleProducts picks
 * the eligible apps of each product into the shared _appsForDownload list, then
 * DownloadAppsInternalAsync downloads them one by one through DownloadAppAsync, which retries each
 * file. Progress, failure and cancellation are reported through Prism events: the completion and
 * progress handlers read the shared fields, and a CancelDownloadEvent cancels whatever WebClient
 * is currently stored in _client. Because _client, _tcs, _appsForDownload and _downloadingProduct
 * are instance fields, one download runs at a time per instance.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Models;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Mui;
using Constants = Valdanix.DrareVan.Models.Constants.DockConstant;
using System.Net.Http;
using System.ComponentModel;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DockUtilities;

namespace Valdanix.DrareVan.Services.Installation
{
    /// <summary>
    /// Implements IAppDownloader using WebClient; every request carries RevitVersion and
    /// DockVersion headers.
    /// </summary>
    public class AppDownloader : IAppDownloader
    {
        /// <summary>
        /// Used both to publish progress and error events and to receive the cancel request.
        /// </summary>
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Product whose apps are currently downloading; the progress handler reads its Name for
        /// the progress event.
        /// </summary>
        private ProductModel _downloadingProduct;
        /// <summary>
        /// Replaced for each product before its download starts, and read afterwards by
        /// DownloadAppsInternalAsync and by the progress handler to match a URL back to an app.
        /// </summary>
        private List<AppModel> _appsForDownload;
        /// <summary>
        /// Upper bound of the retry loop in DownloadAppAsync, so each installer is tried at most
        /// three times.
        /// </summary>
        private readonly int _maxAttempts = 3;

        /// <summary>
        /// Holds the client of the download in progress, icon or installer, so that CancelDownload
        /// can reach it.
        /// </summary>
        private WebClient _client;
        /// <summary>
        /// Created fresh for each installer attempt and completed by OnDownloadCompleted; it is set
        /// to null after the attempt, so a late completion callback changes nothing.
        /// </summary>
        TaskCompletionSource<bool> _tcs;
        public AppDownloader(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Cancellation arrives as an event rather than a token, so it affects whatever request
            // is active at that moment.
            _eventAggregator.GetEvent<CancelDownloadEvent>().Subscribe(CancelDownload);
        }

        /// <summary>
        /// Wraps the product in a one-item list, so selection, deduplication and the null result
        /// rules are those of DownloadMultipleProducts.
        /// </summary>
        public async Task<List<AppModel>> DownloadSingleProduct(ProductModel product, bool isAutoInstall, bool? isUpdate = false)
        {
            return await DownloadMultipleProducts(new List<ProductModel> { product }, isAutoInstall, isUpdate);
        }

        /// <summary>
        /// Products are processed in order and a failing product does not stop later ones. The
        /// result holds every app that downloaded, each with AppInstallerLocation set. It is empty,
        /// never null, when nothing downloaded.
        /// </summary>
        public async Task<List<AppModel>> DownloadMultipleProducts(List<ProductModel> products, bool isAutoInstall, bool? isUpdate = false)
        {
            List<AppModel> downloadedSuccesfully = new List<AppModel>();


            foreach (var product in products)
            {
                // Null entries are skipped silently.
                if (product == null)
                {
                    continue;
                }
                // Icons are fetched for the product and its groups before any installer; icon
                // failures are swallowed inside DownloadProductIcon.
                await DownloadProductIcon(product);
                if (product.ProductGroups?.Count > 0)
                {
                    foreach (ProductModel productGroup in product.ProductGroups)
                    {
                        await DownloadProductIcon(productGroup);
                    }
                }
                LoggerInternal.WriteLine($"MessageId:93611147334540f88f0c986acd34d51b: Collecting apps for download for product: {product}");
                // Rebuilt per product, so only the current product's apps are downloaded and
                // matched for progress.
                _appsForDownload = new List<AppModel>();
                foreach (var app in product.GetSingleApps())
                {
                    LoggerInternal.WriteLine($"MessageId:93611147334540f88f0c986acd34d51b:Single app in product: {app}");
                    // Update mode marks every app with a pending update as selected, even if the
                    // user did not tick it.
                    if (isUpdate.GetValueOrDefault() && app != null && app.AppInstallStatus == AppStoreStatus.Update)
                    {
                        app.IsSelectedForInstall = true;
                    }
                    // Auto-install marks every app that is not installed as selected; both rules
                    // can only add selections, never clear them.
                    if (isAutoInstall && app != null && app.AppInstallStatus != AppStoreStatus.Installed)
                    {
                        app.IsSelectedForInstall = true;
                    }

                    // An app whose Guid already came down for an earlier product is not fetched
                    // again, so shared apps download once per call.
                    if (app != null && !downloadedSuccesfully.Any(x => x.Guid == app.Guid))
                    {
                        // The app must be licensed in some way (the product activated, the app
                        // activated, or a perpetual or subscription app), unless auto-install
                        // skips that check.
                        if ((product.IsProductActivated() || app.IsAppActivated || app.AppCommerceType == AppCommercialType.Perpetual || app.AppCommerceType == AppCommercialType.Subscription) || isAutoInstall)
                        {
                            // Eligible when not installed or when an update is pending. An
                            // installed HolixaForRevit app is also fetched again when the external
                            // tool check reports it missing.
                            if (app.AppInstallStatus != AppStoreStatus.Installed
                                || (app.Guid == AppGuid.HolixaForRevit
                                    && app.AppInstallStatus == AppStoreStatus.Installed
                                    && !ExternalToolExtension.IsHolixaVELRIVIAExternalInstalled()) || app.AppInstallStatus == AppStoreStatus.Update)
                            {
                                // Apart from all the checks above, the app must be selected,
                                // either by the user or by the two rules above.
                                if (app.IsSelectedForInstall)
                                {
                                    LoggerInternal.WriteLine($"MessageId:318037d22ac742818de9dc13df2fac97: App Activation status: {app.ActivationStatus}");
                                    LoggerInternal.WriteLine($"MessageId:3ac6bf4e6d7d40ea914215919c9bdda1: App added for download: {app}");
                                    _appsForDownload.Add(app);
                                    // Skips the diagnostic block below, which logs every field
                                    // that could explain a rejection.
                                    continue;
                                }
                            }
                        }
                        LoggerInternal.WriteLine($"MessageId:318037d22ac742818de9dc13df2fac97: App NOT added for download: {app}");
                        LoggerInternal.WriteLine($"MessageId:318037d22ac742818de9dc13df2fac97: Is Selected For Install: {app.IsSelectedForInstall}");
                        LoggerInternal.WriteLine($"MessageId:318037d22ac742818de9dc13df2fac97: App Install Status: {app.AppInstallStatus}");
                        LoggerInternal.WriteLine($"MessageId:318037d22ac742818de9dc13df2fac97: App Activation status: {app.ActivationStatus}");
                        LoggerInternal.WriteLine($"MessageId:318037d22ac742818de9dc13df2fac97: Is App Activated: {app.IsAppActivated}");
                        LoggerInternal.WriteLine($"MessageId:318037d22ac742818de9dc13df2fac97: App Commerce Type: {app.AppCommerceType}");
                    }
                    else
                    {
                        // Reached for a null app or one already downloaded. Building the message
                        // is wrapped in try/catch so that logging cannot stop the loop.
                        try
                        {
                            LoggerInternal.WriteLine($"MessageId:7c0d7384e2aa4527ac704f04bd3b9816\nUnexpected error occurred\nApplication valid: {app != null}\nApplication already downloaded or not set for installation: {downloadedSuccesfully.Any(x => x.Guid == app.Guid)}");
                        }
                        catch (Exception exception)
                        {
                            LoggerInternal.WriteLine($"ErrId:beb6cac0dabb4896aa7995f0e948f898\nUnexpected error occurred", exception);
                        }
                    }
                }


                // A product with no eligible apps only logs and moves on. Otherwise the current
                // product is recorded for progress events before downloading starts.
                if (_appsForDownload.Count > 0)
                {
                    _downloadingProduct = product;
                    List<AppModel> downloadedApps = await DownloadAppsInternalAsync();
                    // A null or empty result means the download of this product failed or was
                    // cancelled; the error event has already been published inside
                    // DownloadAppsInternalAsync.
                    if(downloadedApps?.Count > 0)
                    {
                        downloadedSuccesfully.AddRange(downloadedApps);
                    }
                    else
                    {
                        LoggerInternal.WriteLine($"ErrId:fe74cc616d58400b99cf5e72f623fb61\nProduct: {product.Name}\nDownloaded apps count {downloadedApps?.Count}\ndownloadedSuccesfully returns null");
                    }

                }
                else
                {
                    LoggerInternal.WriteLine($"MessageId:fa8c1cdb3857427884071e543b7e89e2\nUnexpected error occurred. No apps for download.\nProduct: {product.Name}\nApps For Download Count: {_appsForDownload.Count}");
                }
            }
            return downloadedSuccesfully;
        }

        /// <summary>
        /// Downloads every app in _appsForDownload into a fresh temporary folder. It returns the
        /// apps that succeeded, or null on any failure, cancellation or empty input, after
        /// publishing an ErrorOccuredEvent in most of those cases.
        /// </summary>
        private async Task<List<AppModel>> DownloadAppsInternalAsync()
        {
            List<AppModel> downloadedSuccesfully = new List<AppModel>();
            if (!_appsForDownload.IsNullOrEmptyIList())
            {
                var tempFolder = Valdanix.DockUtilities.InputOutputUtils.GetTemporaryPath();

                try
                {
                    LoggerInternal.WriteLine($"MessageId:12faae9d-11de-4cba-b74f-33ce71f22641\nDownloading apps to {tempFolder}\nDownloading apps from the list:\n{string.Join("\n", _appsForDownload.Select(x => x.Name))}");
                    // The folder is created first and then checked, so a creation that silently
                    // left no folder leads to the error branch below.
                    Directory.CreateDirectory(tempFolder);

                    if (Directory.Exists(tempFolder))
                    {
                        foreach (AppModel app in _appsForDownload)
                        {
                            // Apps without an installer URL are skipped with a log entry rather
                            // than failing the whole product.
                            if (!string.IsNullOrEmpty(app.InstallerUrl))
                            {
                                LoggerInternal.WriteLine($"MessageId:47dda8cb64cf4ec3ba23b11995b839a5: Downloading app: {app}");
                                // DownloadAppAsync reports success only by setting
                                // AppInstallerLocation, so that property and the file on disk are
                                // checked instead of the return value.
                                await DownloadAppAsync(app, tempFolder);
                                if (!string.IsNullOrWhiteSpace(app.AppInstallerLocation) && InputOutputUtils.FileExists(app.AppInstallerLocation))
                                {
                                    LoggerInternal.WriteLine($"InfoId:a2567e9a-e995-456a-8a62-f542084116bb\nApp downloaded - {app}-{app.AppInstallerLocation}");
                                    downloadedSuccesfully.Add(app);
                                }
                                else
                                {
                                    LoggerInternal.WriteLine($"Failed to download {app}");
                                    _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs() { Message = MuiHelper.TranslateText("messageCouldNotCompleteDownload", "Could not complete download.") });
                                    LoggerInternal.WriteLine("InfoId:63459efa-1241-473e-981c-d38c25cf9ef8\nAppDownloader: Download failure, not all apps downloaded");
                                    // The first app that fails after all its retries stops the
                                    // rest of the product. Apps already downloaded are not
                                    // returned.
                                    return null;
                                }
                            }
                            else
                            {
                                LoggerInternal.WriteLine($"ErrId:f83279e95e764ee397f291a8263f6071\nUnexpected error occurred\nInstaller Url for {app.Name} is empty");
                            }

                        }
                        // Reaching here means every app with a URL downloaded, so a lower count
                        // comes only from skipped empty URLs. For example, three apps, one with no
                        // URL, give 2/3, which is logged and still returned.
                        if (_appsForDownload.Count == downloadedSuccesfully.Count)
                        {
                            return downloadedSuccesfully;
                        }
                        else if (downloadedSuccesfully.Any())
                        {
                            LoggerInternal.WriteLine($"Info:ad67375a-20da-43be-b52f-7c77de1f501f\nDownloaded {downloadedSuccesfully.Count}/{_appsForDownload.Count} apps");
                            return downloadedSuccesfully;
                        }
                        else
                        {
                            // Every app had an empty URL; this falls through to the null return
                            // without publishing an error.
                            LoggerInternal.WriteLine($"Info:21a9b7e4-a396-4216-b3e4-04da1b13c760\nNo apps downloaded");
                        }

                    }
                    else
                    {
                        LoggerInternal.WriteLine("Failed to create temporary download folder - " + tempFolder);
                        _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs() { Message = MuiHelper.TranslateText("messageCouldNotCreateTemporaryFolder", "Could not create temporary folder for downloads") });

                    }
                    return null;
                }
                catch (Exception exception)
                {
                    // A cancelled request rethrown by DownloadAppAsync ends up here, and so does
                    // any other exception.
                    LoggerInternal.WriteLine($"ErrId:7b50431b67af41cd84e5b213dc6bcc70\nAppDownloader: Download failure", exception);
                    var messageText = "";
                    // The cancellation message of WebClient is matched exactly and replaced by a
                    // fixed text; any other message is shown to the user as it is.
                    if(exception.Message == "The request was aborted: The request was canceled.")
                    {
                        messageText = "Operation cancelled by user";
                    }
                    else
                    {
                        messageText = exception.Message;
                    }
                    _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs() { Message = messageText });

                }
            }
            else
            {
                LoggerInternal.WriteLine($"No apps for download");
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs() { Message = MuiHelper.TranslateText("messageNoValidUrlForApps", "No valid url for apps was found") });
            }
            return null;
        }

        /// <summary>
        /// Tries to download one installer up to _maxAttempts times. Success is recorded by setting
        /// app.AppInstallerLocation; after the last failed attempt the app is returned unchanged.
        /// </summary>
        private async Task<AppModel> DownloadAppAsync(AppModel app, string tempFolder)
        {
            for (int attempt = 1; attempt <= _maxAttempts; attempt++)
            {
                // A new completion source for each attempt keeps a result from an earlier attempt
                // out of this one.
                _tcs = new TaskCompletionSource<bool>();
                // The using disposes the client at the end of each attempt, including when
                // continue starts the next one.
                using (_client = new WebClient())
                try
                {
                    _client.Headers.Add("RevitVersion", $"{Constants.CurrentRevitVersion}"); 
                    _client.Headers.Add("DockVersion", $"{Constants.DockVersion}");
                    // OnDownloadCompleted is subscribed before the download starts, so it sets
                    // _tcs when this request completes.
                    _client.DownloadFileCompleted += OnDownloadCompleted;
                    string fileUrl = app.InstallerUrl;
                    try
                    {
                        // A proxy is set only when the system default proxy maps the URL to
                        // another address. Proxy lookup errors are logged, and the download goes
                        // ahead without one.
                        if (!Equals(WebRequest.DefaultWebProxy.GetProxy(new Uri(fileUrl)), fileUrl))
                        {
                            //https://stackoverflow.com/questions/3582748/creating-a-working-proxy-for-c-sharp-webrequest
                            //https://stackoverflow.com/questions/804020/cant-connect-to-website-behind-proxy
                            //https://learn.microsoft.com/en-us/dotnet/api/system.net.webrequest.proxy?view=netframework-4.7.2
                            WebProxy proxy = new WebProxy(WebRequest.DefaultWebProxy.GetProxy(new Uri(fileUrl)), false);
                            // Sends the Windows credentials of the current user to the proxy.
                            proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                            _client.Proxy = proxy;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerInternal.WriteLine($"ErrId:4851f3deb54e418c844289f1bc029e74\nDownload app - {app} failure", ex);
                    }
                    // The local name is the last segment of the URL, so two apps whose URLs end in
                    // the same file name would write to the same path.
                    string fileName = System.IO.Path.GetFileName(fileUrl);
                    var fullPathToInstaller = System.IO.Path.Combine(tempFolder, fileName);

                    // A leftover file is removed first, so that it cannot pass the existence and
                    // size check below. If deletion fails it is only logged.
                    if (InputOutputUtils.FileExists(fullPathToInstaller))
                    {
                        InputOutputUtils.DeleteFile(fullPathToInstaller);
                        if (InputOutputUtils.FileExists(fullPathToInstaller))
                        {
                            LoggerInternal.WriteLine($"ErrId:626f8de6c1d44200b2429d6959004ab4\nCan not delete file\n{fullPathToInstaller}");
                        }
                    }


                    // Progress events are mapped back to an app by matching the request URL
                    // against InstallerUrl.
                    _client.DownloadProgressChanged += OnDownloadProgressChangedTask;
                    await _client.DownloadFileTaskAsync(new Uri(fileUrl), fullPathToInstaller);


                    // Success needs the completion handler to report true, plus a file that exists
                    // and is not empty. A zero-byte file, for example, moves on to the next
                    // attempt.
                    if (_tcs.Task.Result && InputOutputUtils.FileExists(fullPathToInstaller) && new FileInfo(fullPathToInstaller).Length > 0)
                    {
                        app.AppInstallerLocation = fullPathToInstaller;
                        return app;
                    }
                    else
                    {
                        LoggerInternal.WriteLine($"ErrId:321eaa60c1154e28a0382f1b3a3a453e\nFile download  failed\nServer path:\n{fileUrl}\nLocal installer path:\n{fullPathToInstaller}");
                        LoggerInternal.WriteLine($"ErrId:03cc6e6ffacc469d93999b181cd7d51b\nApp download attempt nr.:{attempt}");
                        continue;
                    }
                }
                catch (WebException exception)
                {
                    // A cancelled request is not retried: rethrowing it ends the whole download in
                    // DownloadAppsInternalAsync.
                    if (exception.Status == WebExceptionStatus.RequestCanceled)
                        throw;
                    LoggerInternal.WriteLine($"ErrId:03cc6e6ffacc469d93999b181cd7d51b\nDownload app web exception - {app} failure. Attempt nr.:{attempt}", exception);
                    // Other web errors wait half a second before the next attempt; any other
                    // exception retries at once.
                    await Task.Delay(500);

                }
                catch (Exception exception)
                {
                    LoggerInternal.WriteLine($"ErrId:03cc6e6ffacc469d93999b181cd7d51a\nDownload app - {app} failure. Attemtp nr.:{attempt}", exception);
                }
                finally
                {
                    _tcs = null;
                }
            }
            return app;
        }

        /// <summary>
        /// Downloads a product icon to {install
        /// root}/FolderDockTools/CurrentRevitVersion/PackIconFolder/{product name}.png and stores
        /// the path in IconLocation. It does nothing when there is no URL or IconLocation is
        /// already set, and it never throws.
        /// </summary>
        private async Task DownloadProductIcon(ProductModel product)
        {
            try
            {
                string productIconUrl = product.IconUrl;

                if (!string.IsNullOrEmpty(productIconUrl) && string.IsNullOrEmpty(product.IconLocation))
                {
                    var appIconFolder = System.IO.Path.Combine(AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData, Environment.SpecialFolderOption.None), AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion, AppInstallConstants.PackIconFolder);
                    // The icon client is stored in _client too, so a cancel request during an icon
                    // download cancels the icon.
                    using (_client = new WebClient())
                    {
                        _client.Headers.Add("RevitVersion", $"{Constants.CurrentRevitVersion}");
                        _client.Headers.Add("DockVersion", $"{Constants.DockVersion}");
                        try
                        {
                            if (!Equals(WebRequest.DefaultWebProxy.GetProxy(new Uri(productIconUrl)), productIconUrl))
                            {
                                //https://stackoverflow.com/questions/3582748/creating-a-working-proxy-for-c-sharp-webrequest
                                //https://stackoverflow.com/questions/804020/cant-connect-to-website-behind-proxy
                                //https://learn.microsoft.com/en-us/dotnet/api/system.net.webrequest.proxy?view=netframework-4.7.2
                                WebProxy proxy = new WebProxy(WebRequest.DefaultWebProxy.GetProxy(new Uri(productIconUrl)), false);
                                proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                _client.Proxy = proxy;
                            }
                        }
                        catch
                        {
                        }

                        // The file name comes from the product name, so each new download replaces
                        // the earlier icon of the same product.
                        var fileName = $"{product.Name}.png";
                        var fullPathToIcon = Path.Combine(appIconFolder, fileName);
                        if (InputOutputUtils.FileExists(fullPathToIcon))
                        {
                            InputOutputUtils.DeleteFile(fullPathToIcon);
                        }

                        try
                        {
                            Directory.CreateDirectory(appIconFolder);
                            // Downloads only when the folder exists and the old file is really
                            // gone. Otherwise any file already there is used as the icon.
                            if (Directory.Exists(appIconFolder) && !File.Exists(fullPathToIcon))
                            {
                                await _client.DownloadFileTaskAsync(new Uri(productIconUrl), fullPathToIcon);
                            }
                        }
                        catch (Exception exception)
                        {
                            LoggerInternal.WriteLine($"ErrId:62041c5815c34e8bac790583263b400b\nAppDownloader: Download failure", exception);
                        }

                        // IconLocation is set only when a file exists afterwards. A failed
                        // download leaves it empty, so the next call tries again.
                        if (InputOutputUtils.FileExists(fullPathToIcon))
                        {
                            product.IconLocation = fullPathToIcon;
                        }

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine($"ErrId:e04cc4d9f45e408ba033540bf8fce07e\nAppDownloader: Product - {product}, Icon Download failure", ex);
            }
        }

        /// <summary>
        /// Completes _tcs for the running installer download: false on error, true on success or
        /// cancellation. On error SetResult(false) wins and the later TrySetResult(true) has no
        /// effect.
        /// </summary>
        private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    LoggerInternal.WriteLine("ErrId:03cc6e6ffacc469d93999b181cd7d52b\nApp download completed with error", e.Error);
                    _tcs?.SetResult(false);
                }
                else if (e.Cancelled)
                {
                    // Cancellation publishes its own message here, and the cancelled request is
                    // then also rethrown by DownloadAppAsync.
                    _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs() { Message = MuiHelper.TranslateText("messageOperationCancelledByUser", "Operation cancelled by user") });
                }
                _tcs?.TrySetResult(true);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:03cc6e6ffacc469d93999b181cd7d555\nApp OnDownload completed error", ex);
            }
        }
        /// <summary>
        /// Expects e.UserState to be a TaskCompletionSource&lt;object&gt; whose AsyncState is the
        /// request Uri. Its AbsoluteUri is matched against InstallerUrl to name the app in the
        /// published percentage; any failure in that lookup is only logged.
        /// </summary>
        private void OnDownloadProgressChangedTask(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            try
            {
                var tcsAsyncResult = e.UserState as TaskCompletionSource<object>;
                var taksAbsoluteUri = (tcsAsyncResult.Task.AsyncState as Uri).AbsoluteUri;
                if (tcsAsyncResult != null
                    && tcsAsyncResult.Task != null
                    && tcsAsyncResult.Task.AsyncState != null
                    && _appsForDownload.Count != 0
                    && !string.IsNullOrEmpty(taksAbsoluteUri))
                {
                    AppModel appWithProgress = _appsForDownload.Find(x => x.InstallerUrl == taksAbsoluteUri);
                    if (appWithProgress != null)
                    {
                        _eventAggregator.GetEvent<DownloadProgressChangedEvent>().Publish(new Valdanix.DrareVan.Events.DownloadProgressChangedEventArgs() { Value = e.ProgressPercentage, ProductName = _downloadingProduct.Name, AppName = appWithProgress.Name });
                    }

                }

            }
            catch (Exception exception)
            {
                LoggerInternal.WriteLine($"ErrId:406ccbc3c26846ee9f61fb54e500181e\nUnexpected error occurred", exception);
            }
        }
        /// <summary>
        /// Cancels whatever client is current. Between attempts, or after the client was disposed,
        /// there may be no request left to cancel.
        /// </summary>
        void CancelDownload()
        {
            if (_client != null)
            {
                _client.CancelAsync();
            }
        }
    }
}
