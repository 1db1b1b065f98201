/*
 * Revit external application that builds a dock pane with a show/hide ribbon button at startup and
 * saves the dock settings at shutdown. OnStartup runs preload objects, fixes the pane id in static
 * fields of cDockVisibilityToggle, reads options and the language, and creates one shared
 * EventAggregator with its controllers. It may then register one store tool from a configured
 * path, and it registers the pane, the ribbon, the toggle button and each installed app's startup
 * hook. OnShutdown calls each installed app's shutdown hook, releases licence leases and stores
 * whether the dock was shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using System.Threading.Tasks;
using Valdanix.Microsoft.Xaml.Behaviors;
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Controllers;
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Classes;
using Valdanix.DrareVan.Commands;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Data.Repositories;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Installation;
using Prism.Events;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.DrareVan.Services.WebServices;
using Valdanix.DrareVan.Style;
using Valdanix.DrareVan.Themes;
using Valdanix.DrareVan.UI;
using Valdanix.DrareVan.UI.AppExternalBehaviour;
using Valdanix.DrareVan.UI.Controllers;
using Valdanix.DrareVan.UI.Utils;
using Valdanix.DrareVan.UI.ViewModels;
using Valdanix.DrareVan.UI.Views;

namespace Valdanix.DrareVan
{
    public class Start : IExternalApplication
    {
        /// <summary>
        /// Created in OnStartup and read again in OnShutdown to find the apps whose shutdown hooks
        /// are called; it stays null if startup fails before it is created.
        /// </summary>
        private InstalledAppRepository _installedAppsRepo;
        /// <summary>
        /// All steps share one try: an exception skips the remaining steps, is logged, and Revit is
        /// still told that startup succeeded.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            try
            {

                // These instances are discarded at once; only what their constructors do matters
                // here.
                _ = new Valdanix.Microsoft.Xaml.Behaviors.Preload();
                _ = new StylesPreload();
                _ = new MuiPreload();
                _ = new Valdanix.DrareVan.Activation.Preload();
                _ = new ThemeManagerPreload();

                // Create and assign DockablePaneId once per session (one instance of the app in a Revit session)
                // The same DockablePaneId instance should be used by:
                // 1) The dockablePane created by an addin
                // 2) The Toggle button of an addin
                cDockVisibilityToggle.DockPaneId = new Guid("{368ED4C7-2B65-4BE0-9025-B9E37DA93C1C}");
                // Must be set before RegisterDockablePane and before the toggle button is built
                // below, since both use this same object.
                cDockVisibilityToggle.DockDockablePaneId = new DockablePaneId(cDockVisibilityToggle.DockPaneId);

                OptionsController.RetrieveOptionsFromRegister(null);
                ConfigAppDomain.SetDockVendorDomainValue();
                MetricsSettingsController.InitSettings();
                // InitSettings runs before CanUseMetrics is read and passed to the app domain
                // config.
                ConfigAppDomain.SetAllowMetricsDomainValue(MetricsSettingsController.CanUseMetrics());
                SetAcMuiLanguage();
                // One aggregator is handed to the repository, the toolbar controller, the
                // installer, the view model, the window and the toggle button, so an event
                // published by one reaches subscribers in the others.
                EventAggregator eventAggregator = new EventAggregator();
                
                RevitEventsController revitEventsController = new RevitEventsController(application);
                revitEventsController.RegisterEvents(application);
                _installedAppsRepo = new InstalledAppRepository(eventAggregator);
                // Loaded once here and used only by the registry update step below.
                IEnumerable<ProductModel> storeProducts = new StoreAppsRepository().GetAllProducts();
                // Started with Task.Run and not awaited, so startup continues while the request
                // runs.
                var dockLicensingValidationTask = Task.Run(async () => await new LicenseMaintenanceDatesWebRequestService().CreateGuidMapModelsAsync());

                //BEGIN ToolBar and FeatureManager Implementation
                RegistryController registryController = new RegistryController();
                RevitToolbarController revitToolbarController = new RevitToolbarController(revitEventsController, registryController, eventAggregator);
                AppInstaller appinstaller =  new AppInstaller(eventAggregator, registryController);
                //END ToolBar and FeatureManager Implementation
                
                //BEGIN Holixa Loading Hack
                var updateRegistry = Valdanix.MsiAppInstaller.Models.SettingsModel.UpdateRegistryEntryForValrizoTools;
                // When the settings flag is set, one store tool is registered from the configured
                // path before the pane is built. On failure the path option is cleared and the
                // flag set to false, the same as after a success.
                if (updateRegistry)
                    try {
                            LoggerInternal.WriteLine("InfoId:ccae24a6-24f0-498b-89f8-94ff8e1b3f2b" +
                        "\nUpdate Registry Entry For Holixa Tools");
                            UpdateRegistryEntryForHolixaTools(appinstaller, storeProducts, eventAggregator);
                            LoggerInternal.WriteLine("InfoId:ccae24a6-24f0-498b-89f8-94ff8e1b3f2b" +
                                "\nRegistry Entry For Holixa Tools Updated");
                    }
                    catch (Exception ex)
                {
                    LoggerInternal.WriteLine("ErrId:4f5fca14-6554-45e4-b553-38440dc0f24b" +
                        "\nUnexpected error occurred", ex);
                    OptionsController.SetValrizoToolsPathValue(string.Empty);
                    OptionsController.SetValrizoToolsUpdateValue(false);

                }
                //END Holixa Loading Hack

                RibbonButton dockButton = CreateDockPaneAndRibbon();

                // The dock pane and the ribbon name WPF types (MainWindow, ImageSource); a local function is compiled
                // as a method of its own, so the steps before it also run where WPF cannot be loaded.
                RibbonButton CreateDockPaneAndRibbon()
                {
                //Create WPF Window
                MainWindow mainWin = new MainWindow(new MainViewModel(eventAggregator,
                    DockLoadingSettings.ConstructRepository(),
                    revitEventsController,
                    RecentlyUsedAppsOrderProvider.ConstructRepository(),
                    _installedAppsRepo,
                    NewsFeedIdProvider.ConstructRepository(),
                    registryController,
                    revitToolbarController),
                    eventAggregator);

                // Register Dockable Window Panel on Revit Start
                application.RegisterDockablePane(cDockVisibilityToggle.DockDockablePaneId,
                    MuiHelper.TranslateText("labelTOOLS4BIMDock", "IXSATO Dock"),
                    mainWin);

                // Create ribbon tab
                application.CreateRibbonTab(MuiHelper.TranslateText("ribbonTabTools4Bim", "IXSATO Dock"));
                // The panel is created under the same translated tab name as CreateRibbonTab just
                // used, so it lands on that tab.
                var tab = application.CreateRibbonPanel(MuiHelper.TranslateText("ribbonTabTools4Bim", "IXSATO Dock"),
                    MuiHelper.TranslateText("ribbonPanelTools4Bim", "IXSATO Dock"));
                // Both push buttons point at this assembly, and each names its command class by
                // its full type name.
                string assemblyLocation = Assembly.GetExecutingAssembly().Location;

                //Ribbon Show / Hide Button
                PushButtonData dockButtonData =
                    new PushButtonData(typeof (cDockVisibilityToggle).FullName,
                    MuiHelper.TranslateText("buttonHideDock", "Hide Dock"),
                    assemblyLocation,
                    typeof (cDockVisibilityToggle).FullName)
                {
                    Image = ImageUtils.BitmapToImageSource(ImageResources.not_show__16x16_),
                    LargeImage = ImageUtils.BitmapToImageSource(ImageResources.not_show__32x32_)
                };
                // This is the button that the toggle button rewrites later; its initial Hide text
                // and not_show icons equal the primary pair used for the Show state.
                RibbonButton dockButton = tab.AddItem(dockButtonData) as RibbonButton;

                //Ribbon About Button
                PushButtonData aboutButtonData =
                    new PushButtonData(typeof(cAbout).FullName,
                        MuiHelper.TranslateText("buttonAbout", "About"),
                        assemblyLocation,
                        typeof(cAbout).FullName)
                    {
                        Image = ImageUtils.BitmapToImageSource(ImageResources.About_32x32_),
                        LargeImage = ImageUtils.BitmapToImageSource(ImageResources.About_32x32_)
                    };
                tab.AddItem(aboutButtonData);
                return dockButton;
                }

                //Add Show Hide Button for Dock
                cDockVisibilityToggle.DockToggleButton = new DockablePaneToggleButton(cDockVisibilityToggle.DockDockablePaneId,
                    dockButton,
                    ImageResources.not_show__32x32_,
                    MuiHelper.TranslateText("buttonHideDock", "Hide Dock"),
                    ImageResources.show__32x32_,
                    MuiHelper.TranslateText("buttonShowDock", "Show Dock"), 
                    Valdanix.MsiAppInstaller.Models.SettingsModel.RunDockOnRevitStartup && DockStartupSettings.ConstructRepository().Load().ShowDockOnStartup ? ToggleStatus.Show : ToggleStatus.Hidden);
                // The initial state is Show only when RunDockOnRevitStartup and the saved
                // ShowDockOnStartup are both true. For example, startup allowed but a last session
                // that ended hidden gives Hidden. The constructor only stores the text and icons,
                // so SwitchButtonContent is needed to put the matching pair on the button.
                cDockVisibilityToggle.DockToggleButton.SwitchButtonContent();

                // From here on, each Idling pass compares the pane's visibility with this state
                // and corrects the button.
                cDockVisibilityToggle.DockToggleButton.RegisterEvents(application);
                // The toggle command's PreloadUpdates branch publishes through this aggregator.
                cDockVisibilityToggle.DockToggleButton.EventAggregator = eventAggregator;

                //Call Startup for installed app, before creation of ToolBar; ToolBars are created from Tools inside registered Models; Models are registered in app.OnSturtup
                TryToCallOnStartupForLoadedApps(application, _installedAppsRepo, revitToolbarController);



                // Both handlers only write log entries.
                application.ControlledApplication.DocumentClosed += OnDocumentClosed;
                application.ControlledApplication.DocumentOpened += OnDocumentOpen;                

            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:c2af12e6fe614d1f84b6fbf4a9bab624" +
                    "\nUnexpected error occurred", ex);
            }
            return Result.Succeeded;
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            LoggerInternal.WriteLine("InfoId:2036a98a3d7c45989c9291c0596aeadf" +
               "\ndocument has been closed");
        }

        /// <summary>
        /// The event args or their document may be null; the log then shows "null" for the path.
        /// </summary>
        private void OnDocumentOpen(object sender, DocumentOpenedEventArgs e)
        {
            LoggerInternal.WriteLine("InfoId:3f1d733013734b1bb03d7bc69b3b914a" +
               "\nVendor: " + ThemeManager.GetVendorValue() + 
               "\nRevit Version: " + AppInstallConstants.CurrentRevitVersion + 
               "\nAssemby Version: " + AssemblyAttributeUtils.AssemblyVersion +
               "\ndocument has been opened:\n" + (e?.Document?.PathName
                ?? "null"));
        }

        public void SetAcMuiLanguage()
        {
            // Read outside the try, so a failure here is caught only by OnStartup's handler, which
            // then skips the rest of startup.
            string dockLanguage = LanguageHelper.GetDockLanguage();
            try
            {
                // If the app domain call throws, the localisation language is not set and the
                // error is logged.
                ConfigAppDomain.SetDesiredLanguage(dockLanguage);
                Ac.Mui.Localization.Language = dockLanguage;
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:5d33ff4901ed43e595a8d4a0d7b30977" +
                    "\nUnexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Flattens every installed product's features into one list and runs each through
        /// TryToCallOnStartupForLoadedApp. It writes a single log entry with one line per app,
        /// holding the toolbar message that app returned. A null or empty list logs an error entry
        /// instead.
        /// </summary>
        public void TryToCallOnStartupForLoadedApps(UIControlledApplication application, InstalledAppRepository installedAppRepo, RevitToolbarController revitToolbarController)
        {
            try
            {
                var installedProducts = installedAppRepo.GetAllProducts();
                // The ?. guards only a null product list; an exception inside SelectMany is logged
                // by the catch below.
                var installedApps = installedProducts?.SelectMany(p => p.Features).ToList();
                if (installedApps != null && installedApps.Any())
                {
                    string message = "InfoId:4707fbcb-c886-4b34-b556-53e9af6dcf31" +
                    "\nCreate Toolbars Without Activating Tabs.\nCreating toolbar for:\n\n";
                    // Each app's errors are caught inside TryToCallOnStartupForLoadedApp, so one
                    // failing app does not stop the loop. An app with no toolbar message adds an
                    // empty line.
                    foreach(AppModel inApp in installedApps)
                        message +=
                        TryToCallOnStartupForLoadedApp(inApp, application, revitToolbarController)
                        + "\n";
                    LoggerInternal.WriteLine(message);
                    
                }
                else
                    LoggerInternal.WriteLine("ErrId:8bcb74d2def14ed79aa938b19b341d35" +
                        "\ninstalledApps = null");
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:98240e1bc07844b583b73fd7990296dc" +
                    "\nUnexpected error occurred", ex);

            }
        }

        /// <summary>
        /// Skips null apps and apps marked for uninstall, and it goes on only if LoadAssembly left
        /// an assembly. It builds a toolbar when the app asks for one, except for the
        /// SmartBrowserFree name, and then calls the app's startup hook. It returns the toolbar
        /// message, or an empty string when no toolbar step ran.
        /// </summary>
        public string TryToCallOnStartupForLoadedApp(AppModel installedApp, UIControlledApplication application, RevitToolbarController revitToolbarController)
        {
            string cacheMessage = string.Empty;
            try
            {
                if (installedApp != null && !installedApp.Uninstall)
                {
                    installedApp.LoadAssembly();

                    if (installedApp.Assembly != null)
                    {
                        //create a toolbar at startup and save the toolbarform as dll string info
                        try
                        {
                            // The toolbar step has its own try so that the startup hook below
                            // still runs when it fails.
                            if (installedApp.CreateRevitToolbar && installedApp.Name != Models.Constants.AppName.SmartBrowserFree)
                            {
                                cacheMessage = revitToolbarController?.CreateToolbarWithoutActivatingTabOnStartUp(installedApp);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerInternal.WriteLine("ErrId:ebcdcc4b23414c758c5a0e7932d50d75" +
                                "\nUnexpected error occurred", ex);
                        }

                        new AppStartupShutdownBehaviour(installedApp.Assembly).TryCallOnStartup(application);

                    }

                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:4c9eff341b2449c68ab65c2d23bb914c" +
                    "\nUnexpected error occurred", ex);
            }
            return cacheMessage;
        }

        /// <summary>
        /// Shutdown hooks run first and outside this try; they catch their own errors, so the steps
        /// below still run.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            TryToCallOnShutdownForLoadedApps(application);
            try
            {
                // A licensing exception during the release is ignored, while any other exception
                // skips the saves and is logged. The ShowDockOnStartup value saved next is what
                // OnStartup reads to choose the toggle button's initial state.
                ReleaseFeaturesLeases();

                //Save Dock Settings
                DockStartupSettings.ConstructRepository().Save(new DockStartupSettings { ShowDockOnStartup = cDockVisibilityToggle.DockToggleButton.ToggleState == ToggleStatus.Show });

                // Loads, changes one field and saves back, so the other stored dock loading
                // settings keep their values; from now on DockOpenFirstTime reads false.
                var dockLoadingSettingsRepo = DockLoadingSettings.ConstructRepository();
                var dockLoadingSettings = dockLoadingSettingsRepo.Load();
                dockLoadingSettings.DockOpenFirstTime = false;
                dockLoadingSettingsRepo.Save(dockLoadingSettings);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:a3217679c84f4745a00c0717d83effc8" +
                    "\nUnexpected error occurred", ex);
            }

            return Result.Succeeded;
        }
        
        /// <summary>
        /// Only DockLicensingException is swallowed; other exceptions reach OnShutdown's catch.
        /// </summary>
        private static void ReleaseFeaturesLeases()
        {
            try
            {
                DockLicensing.SpDistributorDecorator.ReleaseLeases();
            }
            catch (DockLicensing.DockLicensingException)
            {
            }        
        }

        /// <summary>
        /// Uses the repository kept from OnStartup; a null repository, product list or feature list
        /// makes this a no-op.
        /// </summary>
        public void TryToCallOnShutdownForLoadedApps(UIControlledApplication application)
        {
            try
            {
                var installedProducts = _installedAppsRepo?.GetAllProducts()?.ToList();
                var installedApps = installedProducts?.SelectMany(p => p.Features)?.ToList();
                if (installedApps != null)
                    foreach (var app in installedApps)
                        new AppStartupShutdownBehaviour(app.Assembly)?.TryCallOnShutdown(application);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:46668b81862e4228a6fe499b7b758d86" +
                    "\nUnexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Takes the first feature of the store product with the matching fixed GUID, and does
        /// nothing if either is missing. It points the feature at the configured path and has the
        /// installer write the tool file. It then reads the assembly name from that XML, fills in
        /// the config location, assembly name and status, builds the feature with ReadAppFromDtx,
        /// registers it as installed and clears both options.
        /// </summary>
        private void UpdateRegistryEntryForHolixaTools(AppInstaller appinstaller, IEnumerable<ProductModel> storeProducts, EventAggregator eventAggregator)
        {
            var product = storeProducts.ToList().FirstOrDefault(x => x.Guid == Models.Constants.AppGuid.HolixaForRevit);
            var appHolixa = product?.Features.FirstOrDefault();
            if (appHolixa != null)
            {
                appHolixa.InstallPathFinal = Valdanix.MsiAppInstaller.Models.SettingsModel.UpdateRegistryEntryForValrizoToolsPath;
                appinstaller.GenerateMissingFilesForUnsupportedTool(appHolixa, out var toolfile);
                // Removes every .\\ from the XML value so it joins cleanly under the tool file's
                // folder; for example, .\\x.dll next to dir\\t.xml gives dir\\x.dll.
                var assembly = appinstaller.GetValueFromXml(toolfile, "Assembly").Replace(".\\", "");
                var ClassName = appinstaller.GetValueFromXml(toolfile, "FullClassName");
                var assemblyPath = Path.Combine(Path.GetDirectoryName(toolfile), assembly);
                appHolixa.AppConfigLocation = Path.GetDirectoryName(assemblyPath);

                var assemblyPath_new = Path.Combine(Path.GetDirectoryName(toolfile), assembly);
                appHolixa.AppConfigLocation = Path.GetDirectoryName(assemblyPath_new);
                // Only the file name part of the assembly value is kept.
                appHolixa.AssemblyName = Path.GetFileName(assembly);
                // Status is the text Release followed directly by the feature's RevitVersion.
                appHolixa.Status = $"Release{appHolixa.RevitVersion}";
                var productfeature = new ReadAppFromDtx(eventAggregator).ReadApp(appHolixa, assemblyPath_new);
                appinstaller.RegisterInstalledApp(productfeature, product);

                // Cleared only after a successful registration; OnStartup's catch clears the same
                // two options when this method throws.
                OptionsController.SetValrizoToolsPathValue(string.Empty);
                OptionsController.SetValrizoToolsUpdateValue(false);

            }
        }
    }
}
