/*
 * Drives the dock window as its shell view model: it holds the page shown (CurrentViewModel), the
 * page to return to (PreviousViewModel) and a single overlay slot (ModalContentModel), and reacts
 * to Prism events published by child view models. The constructor stores the injected repositories
 * and controllers, builds the merged app repository and the activation view model, then subscribes
 * the handlers. Most handlers need StartupWindowLoadedEvent to have run first, because
 * LoadWithModalProgress creates the apps view model, dock update controller, installer, downloader
 * and recent-products list they use. Install, update, uninstall and deactivation flows swap
 * progress and message screens into the overlay and end with ReloadAllProducts.
 */
using Ac.Licensing.Models;
using Ac.Dock.AppRemover.Utils;

using Valdanix.AppApi.Models.Menu;
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Controllers;
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Data.Repositories;
using Valdanix.DrareVan.Data.Repositories.AppRepositoriesMerge;
using Valdanix.DrareVan.Data.Repositories.Interfaces;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Installation;
using Valdanix.DrareVan.Services.Installation.GenericTools;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.DrareVan.Themes;
using Valdanix.DrareVan.UI.Controllers;
using Valdanix.DrareVan.UI.Services;
using Valdanix.DrareVan.UI.Utils;
using Microsoft.Win32;

using Prism.Events;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Action = System.Action;

namespace Valdanix.DrareVan.UI.ViewModels
{
    /// <summary>
    /// Every page change in this class is an assignment to CurrentViewModel and every overlay
    /// change is an assignment to ModalContentModel. Both setters raise PropertyChanged, which is
    /// how a bound view learns of the change.
    /// </summary>
    public class MainViewModel : ModelBase
    {
        #region Properties/Fields

        /// <summary>
        /// Shared Prism aggregator. It is passed into every child view model this class builds, so
        /// events those children publish come back to the handlers registered in SubscribeToEvents.
        /// </summary>
        private IEventAggregator _eventAggregator;
        private IAppRepository _appStoreRepo;
        private IInstalledAppRepository _installedAppRepo;
        /// <summary>
        /// Merged view over the installed and store repositories. Its AllProducts is the lookup
        /// source for activation, deactivation and download mapping, and ReloadAllProducts calls
        /// Reload on it after every install or uninstall.
        /// </summary>
        private IAllAppsRepository _allAppsRepository;
        /// <summary>
        /// Both _appInstaller and _appDownloader are first created in InitializeCurrentViewModel.
        /// The single-product install path creates them itself when they are still null, but the
        /// other flows dereference them directly.
        /// </summary>
        private IAppInstaller _appInstaller;
        private IAppDownloader _appDownloader;
        private IRepository<DockLoadingSettings> _dockLoadingSettingsProvider;
        private IRepository<RecentlyUsedAppsOrderProvider> _recentlyUsedAppsOrderProvider;
        private IRepository<NewsFeedIdProvider> _newsFeedIdsProvider;
        private RevitEventsController _revitEventsController;
        private RegistryController _registryController;
        private OptionsController _settingsController;
        private RevitToolbarController _revitToolbarController;
        private IViewModel _currentViewModel;
        private IActivationViewModel _activationViewModel;
        private AppsViewModel _appsViewModel;
        private RecentProductsViewModel _recentProductsViewModel;
        private ModalContentViewModel _modalContentModel;
        /// <summary>
        /// Stays null until InitializeCurrentViewModel runs, and also stays null if
        /// _activationViewModel.Load() throws first. Some callers guard with ?. and ?? false;
        /// GetTrialCodeAsync, LoadCurrentViewModel and ReloadAllProducts read it directly.
        /// </summary>
        private DockUpdateController _dockUpdateController;
        private bool _needsUpdate;
        private IViewModel _previousViewModel;
        private bool _newsAvailable;
        /// <summary>
        /// Written inside the first Task.Run of LoadWithModalProgress and read by the later phases
        /// of the same method, which run only after that task has been awaited.
        /// </summary>
        private ProductModel _productToPreActivate;
        /// <summary>
        /// Set only by a reactivation call of ActivateAndInstallAppsAsync and read by
        /// GenerateSucessFullActivationMessage to choose "reactivated" over "activated" wording. It
        /// is cleared when that method ends.
        /// </summary>
        private bool _isReactiveted;

        /// <summary>
        /// GUIDs of features whose installation or activation appends the restart notice. Both
        /// lookups lowercase the feature GUID and then compare with ==, so an entry here matches
        /// only if it is stored in lowercase.
        /// </summary>
        private List<string> _restartRequiredFeaturesGuidsList = new List<string>()
        {
            AppGuid.SmartBrowserSimple, AppGuid.SmartBrowserPower, AppGuid.SmartBrowserPro,
            AppGuid.LibraryManager, AppGuid.PanelPacker, AppGuid.SmartSelect
        };

        public Dispatcher ParentDispatcher { get; set; }

        /// <summary>
        /// Assigned from Task.Run bodies as well as from the calling thread. The setter does no
        /// thread marshalling of its own, and it raises PropertyChanged even when the same instance
        /// is assigned again.
        /// </summary>
        public IViewModel CurrentViewModel
        {
            get { return _currentViewModel; }
            set
            {
                _currentViewModel = value;
                OnPropertyChanged(nameof(CurrentViewModel));
            }
        }

        /// <summary>
        /// Captured before navigation by SetCurrentViewModelByType, OpenLicenseManager and
        /// OpenActivationView, and consumed by LoadPreviousView. The other assignments to
        /// CurrentViewModel leave it unchanged.
        /// </summary>
        public IViewModel PreviousViewModel
        {
            get { return _previousViewModel; }
            set
            {
                _previousViewModel = value;
                OnPropertyChanged(nameof(PreviousViewModel));
            }
        }

        /// <summary>
        /// There is only one overlay slot. Each Show* call replaces whatever was displayed, and
        /// dialog helpers such as GetYesNoResult await the answer on the exact instance stored
        /// here.
        /// </summary>
        public ModalContentViewModel ModalContentModel
        {
            get { return _modalContentModel; }
            set
            {
                _modalContentModel = value;
                OnPropertyChanged(nameof(ModalContentModel));
            }
        }

        public ICommand ChangeViewCommand { get; private set; }
        public ICommand LicenseManagerCommand { get; private set; }
        public ICommand OpenNewsfeedCommand { get; private set; }

        /// <summary>
        /// Recomputed in InitializeCurrentViewModel and ReloadAllProducts. It is true when any
        /// product reports NeedsUpdate() or when the dock itself has an update available.
        /// </summary>
        public bool NeedsUpdate
        {
            get { return _needsUpdate; }
            set
            {
                _needsUpdate = value;
                OnPropertyChanged(nameof(NeedsUpdate));
            }
        }

        public bool NewsAvailable
        {
            get { return _newsAvailable; }
            set
            {
                _newsAvailable = value;
                OnPropertyChanged(nameof(NewsAvailable));
            }
        }

        #endregion Properties/Fields

        #region Constructors

        /// <summary>
        /// Assignment order matters here. UninstallDelayedApps uses _installedAppRepo and
        /// _registryController, so it has to follow their assignment. Subscription comes last, so
        /// no handler can run before every field set here exists.
        /// </summary>
        public MainViewModel(IEventAggregator eventAggregator,
            IRepository<DockLoadingSettings> dockLoadingSettingsProvider,
            RevitEventsController controller,
            IRepository<RecentlyUsedAppsOrderProvider> recentlyUsedAppsOrderProvider,
            IInstalledAppRepository installedAppRepo,
            IRepository<NewsFeedIdProvider> newsFeedIdsProvider,
            RegistryController registryController,
            RevitToolbarController revitToolbarController)
        {
            _eventAggregator = eventAggregator;

            // The overlay model is created here, before any event can arrive, so ModalContentModel
            // is never null when a flow replaces it later.
            ModalContentModel = new ModalContentViewModel(_eventAggregator);
            ModalContentUtilities.Init(_eventAggregator);

            _revitEventsController = controller;
            _dockLoadingSettingsProvider = dockLoadingSettingsProvider;
            _recentlyUsedAppsOrderProvider = recentlyUsedAppsOrderProvider;
            _newsFeedIdsProvider = newsFeedIdsProvider;
            _registryController = registryController;
            _settingsController = new OptionsController();
            _revitToolbarController = revitToolbarController;
            _installedAppRepo = installedAppRepo;

            UninstallDelayedApps();

            _appStoreRepo = new StoreAppsRepository();

            // The installed repository is listed before the store repository.
            // AppsRepositoryMergerByWeb combines the two into the single AllProducts list used
            // everywhere else.
            _allAppsRepository = new AllAppsRepository(new List<IAppRepository>
                { _installedAppRepo, _appStoreRepo }, new AppsRepositoryMergerByWeb());

            _activationViewModel = new Valdanix.DrareVan.Activation.ActivationViewModel(_eventAggregator, _allAppsRepository);

            // The command parameter is the Type of the page to show. It goes straight to
            // SetCurrentViewModelByType, which first records the current page as
            // PreviousViewModel.
            ChangeViewCommand = new RelayCommand<Type>(
               viewType => SetCurrentViewModelByType(viewType));

            LicenseManagerCommand = new RelayCommand(OpenLicenseManager);
            OpenNewsfeedCommand = new RelayCommand(OpenNewsfeed);

            SubscribeToEvents();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Each subscription forwards the payload to one private handler. The async lambdas are
        /// void-returning delegates, so Publish returns to the publisher at the handler's first
        /// await, and the flows that follow continue on their own.
        /// </summary>
        private void SubscribeToEvents()
        {
            _eventAggregator.GetEvent<OpenViewEvent>()
                .Subscribe(x => SetCurrentViewModel(x));

            _eventAggregator.GetEvent<ErrorOccuredEvent>()
                .Subscribe(e => ShowErrorMessage(e));

            _eventAggregator.GetEvent<ShowMessageEvent>()
                .Subscribe(msg => ShowMessage(msg));

            // Plain activation passes null, so ActivateAndInstallAppsAsync uses whatever key the
            // activation view model already holds. Reactivation below passes its key explicitly,
            // which also sets the reactivation wording.
            _eventAggregator.GetEvent<StartActivationEvent>()
               .Subscribe(async () => await ActivateAndInstallAppsAsync(null));

            _eventAggregator.GetEvent<StartReactivationEvent>()
                .Subscribe(async (x) => await ActivateAndInstallAppsAsync(x.ReactivationKey));

            _eventAggregator.GetEvent<DeactivateEvent>()
               .Subscribe(async () => await DeactivateLicensesAsync());

            _eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>()
              .Subscribe(async (appPackNameAndGuid) => await DownloadAndInstallSingleProductAsync(appPackNameAndGuid));

            _eventAggregator.GetEvent<StartTrialActivationEvent>()
                .Subscribe(async (args) => await GetTrialCodeAsync(args.ProductName, args.ProductShortName, args.ProductGuid));

            // FreeToolRegistrationCancelledEvent and GoBackToAllAppsEvent both use the
            // parameterless LoadAppsViewModel overload. That overload reuses the existing apps
            // view model, whereas LoadAppsViewModel(bool) builds a new one.
            _eventAggregator.GetEvent<FreeToolRegistrationCancelledEvent>()
                .Subscribe(() => LoadAppsViewModel());

            _eventAggregator.GetEvent<RefreshActivationViewModelEvent>()
                .Subscribe(() => RefreshActivationViewModel());

            _eventAggregator.GetEvent<StartFreeToolActivationEvent>()
                .Subscribe(args => StartFreeToolActivation(args));

            _eventAggregator.GetEvent<StartUpdateEvent>()
                .Subscribe(async (args) => await UpdateProductsAsync(args));

            _eventAggregator.GetEvent<AddToRecentlyUsedProductsEvent>()
                .Subscribe(args => AddToRecentlyUsedProducts(args));

            // Startup is event-driven: the window's loaded event triggers LoadWithModalProgress,
            // which creates the objects most other handlers depend on.
            _eventAggregator.GetEvent<StartupWindowLoadedEvent>()
                .Subscribe(async () => await LoadWithModalProgress());

            _eventAggregator.GetEvent<GoBackToAllAppsEvent>()
                .Subscribe(() => LoadAppsViewModel());

            _eventAggregator.GetEvent<UninstallProductEvent>()
                .Subscribe(async (args) => await UninstallProduct(args));

            _eventAggregator.GetEvent<UpdateDockSettingsEvent>()
                .Subscribe(() => UpdateDockSettings());

            _eventAggregator.GetEvent<ActivationCancelledEvent>()
                .Subscribe(() => ReloadInactiveProductViewModel());

            _eventAggregator.GetEvent<UninstallMultipleProductsEvent>()
                .Subscribe(async (args) => await UninstallMultipleProducts(args));

            _eventAggregator.GetEvent<DownloadAndInstallMultipleProductsEvent>()
                .Subscribe(async (args) => await DownloadAndInstallMultipleProducts(args));

            _eventAggregator.GetEvent<DockUpdateAvailableEvent>()
                .Subscribe(() => ShowDockUpdateAvailable());

            _eventAggregator.GetEvent<DownloadAndInstallDockUpdate>()
                .Subscribe(async () => await UpdateDockToNewestVersion());

            _eventAggregator.GetEvent<OpenProductDetailsFromActivationEvent>()
                .Subscribe(obj => OpenProductInfoWindow(obj));

            _eventAggregator.GetEvent<ReloadAllProductsEvent>()
                .Subscribe(() => ReloadAllProducts());

            _eventAggregator.GetEvent<OpenSmartBrowserFreeEvent>()
                .Subscribe(() => OpenSmartBrowserFree());

            // Unlike DockUpdateAvailableEvent above, this path first switches the page to the apps
            // list and then shows the update overlay.
            _eventAggregator.GetEvent<ShowDockUpdateAvailableEvent>()
                .Subscribe(() => ShowDockUpdateAvailableCritical());

            _eventAggregator.GetEvent<ShowWelcomeDataTestEvent>()
                .Subscribe(() => ShowWelcomeWindow());

            _eventAggregator.GetEvent<LoadPreviousViewModelEvent>()
                .Subscribe(() => LoadPreviousView());

            _eventAggregator.GetEvent<FreeToolActivationCompleteEvent>()
              .Subscribe(obj => OpenFreeTool(obj));

            _eventAggregator.GetEvent<FreeToolLoadEvent>()
                .Subscribe(() => LoadFreeTool());

            _eventAggregator.GetEvent<StartNlmManagementEvent>()
                .Subscribe(() => OpenActivationView());
        }

        /// <summary>
        /// A new NewsFeedViewModel is built on each open. SaveNewsFeedList runs before
        /// CheckIfNewsAvailable, so the NewsAvailable flag copied afterwards reflects the list as
        /// it was saved on opening. Any failure is only logged.
        /// </summary>
        private void OpenNewsfeed(object obj)
        {
            try
            {
                NewsFeedViewModel newsFeedViewModel = new NewsFeedViewModel(_eventAggregator, _newsFeedIdsProvider);
                CurrentViewModel = newsFeedViewModel;
                newsFeedViewModel.SaveNewsFeedList();
                newsFeedViewModel.CheckIfNewsAvailable();
                NewsAvailable = newsFeedViewModel.NewsAvailable;
            }
            catch (Exception ex)
            {
                {
                    LoggerInternal.WriteLine("ErrId:4add7df21d3e41eaa0a727ad5b1e0543\nUnexpected error occurred.\nOpen news feed failure.", ex, LoggerInternal.MessageTypes.Error);
                }
            }
        }

        /// <summary>
        /// WasChecked is reset before Refresh so that the connection state is evaluated again for
        /// this view. The shared activation view model is refreshed and switched into
        /// license-management mode before it becomes the current page, and the old page is kept for
        /// LoadPreviousView.
        /// </summary>
        private void OpenLicenseManager(object obj)
        {
            try
            {
                InternetConnectionService.WasChecked = false;

                _activationViewModel.Refresh(null);
                _activationViewModel.ManageLicenses();
                PreviousViewModel = CurrentViewModel;
                CurrentViewModel = _activationViewModel;
            }
            catch (Exception ex)
            {
                {
                    LoggerInternal.WriteLine("ErrId:4057b702-8269-4439-8e13-36b69ff1e479\nUnexpected error occurred.\nFailed to load License Manager\nOpen news feed failure.", ex, LoggerInternal.MessageTypes.Error);
                }
            }
        }

        /// <summary>
        /// Startup runs in stages. First, on the calling thread, generic add-ins are loaded. Then a
        /// pool task decides whether a preconfigured trial should be auto-activated. A second pool
        /// task shows the loading screen and builds the view models. An optional trial activation
        /// and install follows. Finally the start page is chosen and the overlay is hidden.
        /// </summary>
        private async Task LoadWithModalProgress()
        {
            LoadGenericToolsAddins();
            
            bool isAutoActivationValid = false;

            await Task.Run(() =>
            {
                // The theme value names a product whose trial should start on first load. "NONE"
                // is treated the same as an empty value, so in that case no product is looked up
                // and isAutoActivationValid stays false.
                string preactiveTrial = ThemeManager.GetValue("PreActivateTrial");

                if (preactiveTrial == "NONE")
                {
                    preactiveTrial = string.Empty;
                }
                if (!string.IsNullOrEmpty(preactiveTrial))
                {
                    preactiveTrial = preactiveTrial.Replace("Sort And Cope", "Sort&Cope");

                    // The match is by exact product Name after the replacement above. When no
                    // product matches, the result is null and auto-activation is skipped.
                    _productToPreActivate = _allAppsRepository.AllProducts.ToList().FirstOrDefault(x => x.Name == preactiveTrial);

                    if (_productToPreActivate != null)
                    {
                        // A fresh ActivatedAppsRepository reads the licenses already held.
                        // Auto-activation is valid only when IsFeaturesSetExist reports that the
                        // product's feature set is not already present among those licenses, so an
                        // already licensed product is not trialled again.
                        ActivatedAppsRepository obj = new ActivatedAppsRepository(_eventAggregator);
                        obj.ReadLicenses();
                        LoggerInternal.WriteLine("InfoId:a264c2c5-9dde-47f9-8077-675543c96721\nCall ReadLicenses()\nMainViewModel -> LoadWithModalProgress()");

                        isAutoActivationValid = !FeaturesHelper.IsFeaturesSetExist(_productToPreActivate.Features, obj.AllLicenses);
                    }
                }
            });

            await Task.Run(() =>
            {
                // For vendor "AGA" the intro screen is shown first. ShowProgress then replaces it
                // only when a trial will be activated, because both use the single
                // ModalContentModel slot. Every other vendor gets the progress screen right away.
                if (ThemeManager.GetVendorValue() == "AGA")
                {
                    ModalContentModel = ModalContentUtilities.ShowLoadingIntroScreen();
                    if (isAutoActivationValid)
                    {
                        string msg = MuiHelper.TranslateText("messageLoadingPleaseWait", "Loading, please wait...");

                        ShowProgress(msg);
                    }
                }
                else
                {
                    string msg = MuiHelper.TranslateText("messageLoadingPleaseWait", "Loading, please wait...");

                    ShowProgress(msg);
                }

                // isAutoActivationValid is passed as skipUpdate, so the apps view model is built
                // with that flag set whenever a trial is about to be activated.
                InitializeCurrentViewModel(isAutoActivationValid);

                if (isAutoActivationValid)
                {
                    _activationViewModel.StartTrial(_productToPreActivate.Name, _productToPreActivate.Guid, _productToPreActivate.TrialType);
                }
            });

            // Each step depends on the one before it. The install runs only when a trial code was
            // received and activation ran, and it uses isAutoInstall = true with no single
            // feature, so the whole product is installed and no success message is shown.
            if (isAutoActivationValid)
            {
                bool trialResult = await GetTrialCodeAndDoActivationAsync();

                if (trialResult)
                {
                    await DownloadAndInstallSingleProductInternalAsync(_productToPreActivate, null, true);
                }
            }

            // LoadCurrentViewModel may start its own background task to pick the start page.
            // HideModalContent here therefore does not wait for that choice to be made.
            await Task.Run(() =>
            {
                LoadCurrentViewModel();
                HideModalContent();
            });

            // The null-conditional with ?? false covers the case where InitializeCurrentViewModel
            // failed before creating the controller. In that case no dock update notice is
            // published.
            if (_dockUpdateController?.DockUpdateAvailable ?? false)
            {
                _eventAggregator.GetEvent<DockUpdateAvailableEvent>().Publish();
            }
        }

        /// <summary>
        /// Scans every installed app and loads the add-in file of those that GenericToolsProvider
        /// reports as generic, using the add-in name that provider supplies.
        /// </summary>
        private void LoadGenericToolsAddins()
        {
            var installedTools = _installedAppRepo.GetInstalledApps();

            foreach (var tool in installedTools)
            {
                var toolProvider = new GenericToolsProvider(tool);

                if (toolProvider.IsToolGeneric())
                {
                    LoadGenericToolAddin(tool, toolProvider.AddinName);
                }
            }
        }

        /// <summary>
        /// HolixaForRevit is always skipped. Other apps need an AppLocation and an add-in name, and
        /// both the app assembly and the add-in file must exist on disk. For example, AppLocation
        /// "dir" and addinName "a.addin" give "dir\a.addin". A load failure is logged so the
        /// remaining tools still load.
        /// </summary>
        private void LoadGenericToolAddin(AppModel installedApp, string addinName)
        {
            if (installedApp.Guid == AppGuid.HolixaForRevit)
            {
                return;
            }

            if (installedApp?.AppLocation == null || string.IsNullOrEmpty(addinName))
            {
                return;
            }

            var addinFilePath = Path.Combine(installedApp.AppLocation, addinName);

            if (File.Exists(installedApp.AssemblyLocation) && File.Exists(addinFilePath))
            {
                
                try
                {
                    _revitEventsController.UiApp.LoadAddIn(addinFilePath);
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine("ErrId:d782f47c642a40039540667db5a8fb16" + "\nUnexpected error occurred\nUnable to load addin\n" + addinFilePath, ex, LoggerInternal.MessageTypes.Error);
                }
            }
        }

        /// <summary>
        /// Each step depends on the previous one. The dock update controller must exist before
        /// LoadAppsViewModel, which receives it. NeedsUpdate reads the new apps list.
        /// RecentProductsViewModel wraps the apps view model. An exception anywhere is only logged,
        /// and the fields after the failing step stay null.
        /// </summary>
        private void InitializeCurrentViewModel(bool skipUpdate)
        {
            try
            {
                _activationViewModel.Load();

                _dockUpdateController = new DockUpdateController(_eventAggregator);

                _appInstaller = new AppInstaller(_eventAggregator, _registryController);
                _appDownloader = new AppDownloader(_eventAggregator);

                LoadAppsViewModel(skipUpdate);

                NeedsUpdate = _appsViewModel.AllProducts.Any(a => a.NeedsUpdate()) || _dockUpdateController.DockUpdateAvailable;
                _recentProductsViewModel = new RecentProductsViewModel(_eventAggregator, _appsViewModel, _recentlyUsedAppsOrderProvider, _activationViewModel);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:d782f47c642a40039540667db5a8fb16" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
            }
        }

        /// <summary>
        /// Always builds a new AppsViewModel and replaces the previous one. Pages that already hold
        /// the old instance are not updated.
        /// </summary>
        private void LoadAppsViewModel(bool skipUpdate)
        {
            _appsViewModel = new AppsViewModel(_allAppsRepository, _eventAggregator,
                _revitEventsController, _revitToolbarController, _activationViewModel, _dockUpdateController, _dockLoadingSettingsProvider, skipUpdate);
        }

        /// <summary>
        /// When the server is reachable and the metrics agreement must be shown, that page is set
        /// synchronously. Otherwise the start page is picked in a background task. The outer catch
        /// only covers exceptions thrown before that task starts; faults inside the task go to the
        /// OnlyOnFaulted continuation, which logs them and falls back to the apps list.
        /// </summary>
        private void LoadCurrentViewModel()
        {
            try
            {
                if (InternetConnectionService.ServerConnectionAvailable() && MetricsSettingsController.AgreementShouldBeShown())
                {
                    CurrentViewModel = LicenseAgreementViewModel.Create(_eventAggregator);
                }
                else
                {
                    Task.Run(async () => 
                    { 
                    CheckForNews();

                        // On the first dock open while online, the welcome page is shown only if
                        // the fetched data is non-empty and the new WelcomeViewModel still has
                        // entries. For example, an empty list from GetWelcomeDataAsync ends on the
                        // apps list.
                        if (_dockLoadingSettingsProvider.Load().DockOpenFirstTime && InternetConnectionService.ServerConnectionAvailable())
                        {
                            WelcomeDataRepository welcomeData = new WelcomeDataRepository();
                            List<string> welcomeDataCollection = await welcomeData.GetWelcomeDataAsync();

                            if (welcomeDataCollection?.Any() == true)
                            {
                                WelcomeViewModel welcomeViewModel = new WelcomeViewModel(welcomeDataCollection, _eventAggregator, _dockLoadingSettingsProvider);

                                if (welcomeViewModel.WelcomeDataCollection.Any())
                                {
                                    CurrentViewModel = welcomeViewModel;
                                }
                                else
                                {
                                    CurrentViewModel = _appsViewModel;
                                }

                            }
                            else
                            {
                                CurrentViewModel = _appsViewModel;
                            }
                        }
                        else if (_dockUpdateController.DockUpdateAvailable && _dockUpdateController.IsUpdateCritical & !_dockUpdateController.CriticalUpdateSkipped)
                        {
                            CurrentViewModel = new WelcomeViewModel(_dockUpdateController, _eventAggregator);
                        }
                        else
                        {
                            CurrentViewModel = _appsViewModel;
                        }
                    }).ContinueWith(t =>
                    {
                        LoggerInternal.WriteLine("ErrId:67c30c4c-9e0f-41d0-a5ee-7ec07cf9894d" + "\nUnexpected error occurred\nFailed to Load Current View Model", t.Exception, LoggerInternal.MessageTypes.Error);
                        CurrentViewModel = _appsViewModel;
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:a29350b9-0e38-4cc5-8872-b97f90243bbf" + "\nUnexpected error occurred\nFailed to Load Current View Model", ex, LoggerInternal.MessageTypes.Error);
            }
        }

        /// <summary>
        /// Only the availability flag is refreshed; the news page itself is not shown. On failure
        /// the exception is logged and NewsAvailable keeps its previous value.
        /// </summary>
        private void CheckForNews()
        {
            try
            {
                var NewsFeedVM = new NewsFeedViewModel(_eventAggregator, _newsFeedIdsProvider);
                NewsFeedVM.CheckIfNewsAvailable();
                NewsAvailable = NewsFeedVM.NewsAvailable;
            }
            catch (Exception ex)
            {
                {
                    LoggerInternal.WriteLine("ErrId:1381ac178e4c4183aa1919d5995bdf19" + "\nUnexpected error occurred\nCheck for news failure.", ex, LoggerInternal.MessageTypes.Error);
                }
            }
        }

        /// <summary>
        /// With no product in the payload, navigation is by type, which also records
        /// PreviousViewModel. With a product, only the inactive-product and product-detail page
        /// types are handled; any other type leaves the page unchanged. This path does not touch
        /// PreviousViewModel.
        /// </summary>
        private void SetCurrentViewModel(OpenViewEventArgs args)
        {
            Type viewType = args.ViewModelType;
            ProductModel product = args.Pack;

            if (product == null)
            {
                SetCurrentViewModelByType(viewType);
                return;
            }

            if (viewType == typeof(InactiveProductViewModel))
            {
                CurrentViewModel = new InactiveProductViewModel(product, _dockUpdateController, _appStoreRepo, _eventAggregator, _activationViewModel);
            }
            else if (viewType == typeof(ProductDetailViewModel))
            {
                ProductDetailViewModel productDetailVM = null;
                // A free product, or a product with any installed free sub-product, gets the
                // constructor overload that also takes the dock loading settings provider. Every
                // other product gets the shorter overload.
                if (product.IsFree() || product.Products.Any(p => p.IsFree() && p.IsInstalled()))
                {
                    productDetailVM = new ProductDetailViewModel(null, product, args.PackGroup, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel,
                        _revitToolbarController, _recentProductsViewModel, _dockLoadingSettingsProvider);
                }
                else
                {
                    productDetailVM = new ProductDetailViewModel(null, product, args.PackGroup, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel,
                        _revitToolbarController, _recentProductsViewModel);
                }
                
                // A product that is activated but not installed opens directly on its info panel
                // rather than the default detail content.
                if(product.IsAnyActivated() && !product.IsInstalled())
                {
                    productDetailVM.OpenProductInfo(null);
                }

                CurrentViewModel = productDetailVM;

                ProductDetailViewModel productDetailViewModel = CurrentViewModel as ProductDetailViewModel;

                // When the external HolixaForRevit tool is not installed but the product lists
                // that feature with a status other than NotInstall, a single-product install event
                // is published. This class handles that event itself in
                // DownloadAndInstallSingleProductAsync.
                if (!ExternalToolExtension.IsHolixaVELRIVIAExternalInstalled())
                {
                    if (productDetailViewModel.CurrentProduct.Features.Any(f => (f.Guid == AppGuid.HolixaForRevit) && (f.AppInstallStatus != AppStoreStatus.NotInstall)))
                    {
                        string productName = (CurrentViewModel as ProductDetailViewModel)?.CurrentProduct.Name;
                        
                        _eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(new DownloadAndInstallSingleProductEventArgs() { ProductName = productName, ProductGuid = productDetailViewModel.CurrentProduct.Guid });
                    }
                }
            }
        }

        /// <summary>
        /// PreviousViewModel is recorded for every call, including calls with a type matched by
        /// none of the branches, which then leave the page as it was. The apps list and the
        /// activation page reuse their shared instances; the other pages are built fresh.
        /// </summary>
        private void SetCurrentViewModelByType(Type type)
        {
            PreviousViewModel = CurrentViewModel;
            if (type == typeof(AppsViewModel))
            {
                _appsViewModel.DisplayAllProducts(null);
                CurrentViewModel = _appsViewModel;
            }
            else if (type == typeof(UpdatesViewModel))
            {
                CurrentViewModel = new UpdatesViewModel(_eventAggregator, _appsViewModel, _activationViewModel, _dockUpdateController, _appStoreRepo, _allAppsRepository);
            }
            else if (type == typeof(HelpAndSupportViewModel))
            {
                try
                {
                    // Products qualify for the help list when they have a help URL without
                    // "[external]" and are not hidden. Root names come first, sorted and distinct.
                    // Non-root names follow with a "-" prefix unless the same name is already in
                    // the list. For example, roots [B, A] and non-roots [A, C] give [A, B, -C,
                    // Other].
                    var productNameListWithRoot = _appsViewModel.AllProducts.FindAll(x => x != null && !string.IsNullOrWhiteSpace(x.HelpUrl) && !x.HelpUrl.Contains("[external]") && !x.Hiden && x.IsRootProduct)
                        .Select(s => s.Name).OrderBy(p => p).Distinct().ToList();

                    var productNameList = _appsViewModel.AllProducts.FindAll(x => x != null && !string.IsNullOrWhiteSpace(x.HelpUrl) && !x.HelpUrl.Contains("[external]") && !x.Hiden && !x.IsRootProduct)
                        .Select(s => s.Name).OrderBy(p => p).Distinct().ToList();

                    List<string> productNameListFinale = new List<string>();
                    productNameListFinale.AddRange(productNameListWithRoot);

                    productNameList.ForEach(x =>
                        {
                            if (!productNameListFinale.Any(r => r == x))
                            {
                                productNameListFinale.Add("-" + x);
                            }
                        });

                    productNameListFinale.Add(MuiHelper.TranslateText("problemDescriptionOther", "Other"));

                    var collection = _activationViewModel.GetAllActiveLicenses();

                    // CurrentViewModel is still the page that was showing when the command ran. If
                    // it is a product detail page, that page receives the help data through
                    // ShowHelpForProductEvent and stays current; otherwise a help-and-support page
                    // is built.
                    ProductDetailViewModel productDetailVMForHelpSupport = CurrentViewModel as ProductDetailViewModel;
                    if (productDetailVMForHelpSupport != null)
                    {
                        ProductModel currentProduct = productDetailVMForHelpSupport.CurrentProduct;
                        _eventAggregator.GetEvent<ShowHelpForProductEvent>().Publish(
                        new ShowHelpForProductEventArgs()
                        {
                            ProductNameList = productNameListFinale,
                            ActiveLicenses = collection
                        });
                    }
                    else
                    {
                        CurrentViewModel = new ProductDetailViewModel(_eventAggregator, productNameListFinale, collection, _recentProductsViewModel);
                    }
                }
                catch (Exception ex)
                {
                    // On failure a help page is still shown, but with an empty product list and
                    // the current active licenses.
                    LoggerInternal.WriteLine("MessageId:c91cee93c96847f5bf474daa97142fff\nHelp and support view load failed:", ex, LoggerInternal.MessageTypes.Error);
                    CurrentViewModel = new ProductDetailViewModel(_eventAggregator, new List<string>(), _activationViewModel.GetAllActiveLicenses(), _recentProductsViewModel);
                }
            }
            else if (type == typeof(NewsFeedViewModel))
            {
                CurrentViewModel = new NewsFeedViewModel(_eventAggregator, _newsFeedIdsProvider);
            }
            else if (type == typeof(Valdanix.DrareVan.Activation.ActivationViewModel))
            {
                CurrentViewModel = _activationViewModel;
            }
        }

        /// <summary>
        /// Activates the key held by the activation view model, maps the activated features to
        /// products, records them in the registry, asks which features to fetch, then downloads and
        /// installs them. The overlay and page are left matching the outcome. A critical dock
        /// update blocks the whole flow.
        /// </summary>
        private async Task ActivateAndInstallAppsAsync(string reactivationKey)
        {
            // A reactivation key is copied into the activation view model and switches the message
            // wording to "reactivated". The log records "[hidden]" instead of the key itself.
            if (!string.IsNullOrEmpty(reactivationKey))
            {
                {
                    LoggerInternal.WriteLine("MessageId:c91cee93c96847f5bf474daa9714276f\nReactivation is started");
                }
                _activationViewModel.ActivationKey = reactivationKey;
                _isReactiveted = true;
                {
                    LoggerInternal.WriteLine("MessageId:c91cee93c96847f5bf474daa9714276f\n_activationViewModel.ActivationKey set to\n"
                        + (_activationViewModel?.ActivationKey != null ? "[hidden]" : "error: _activationViewModel = null"));
                }
            }

            try
            {
                if (_dockUpdateController?.IsUpdateCritical ?? false)
                {
                    ShowDockUpdateAvailable();
                }
                else
                {
                    LoggerInternal.WriteLine("ActivateAndInstallApps invoked");
                    string message = "";
                    bool installationSuccess = false;
                    ShowProgress(MuiHelper.TranslateText("messageActivating", "Activating..."));

                    string key = _activationViewModel.ActivationKey;

                    // A key that was deactivated earlier is removed from the deactivation file
                    // before activation, so it is no longer listed as deactivated.
                    if (DeactivationUtils.GetDeactivatedLicensesKeys().Any(x => x == key))
                    {
                        DeactivationUtils.RemoveLicenseKeyFromFile(key);
                    }

                    // Returns the short names of the activated features. An empty list skips every
                    // later step and only writes the "0 features activated" log line.
                    List<string> activatedFeaturesNameList = await _activationViewModel.ActivateAppsAsync();

                    LoggerInternal.WriteLine($"MessageId:61ab6604025242c1bd56074fd31e45a3" +
                            $"\nFeatures list to be activated:" +
                            $"\n{string.Join("\n", activatedFeaturesNameList.Select(x => x))}");

                    if (activatedFeaturesNameList.Count != 0)
                    {
                        // Each activated product gets the value "1" under its GUID, converted to a
                        // hex-based string, in the installed-tools registry key, and its
                        // activation status is refreshed. Duplicates are removed only afterwards,
                        // so a repeated product writes the same value twice.
                        var activatedProducts = _activationViewModel.GetProductsBeingActivated(key, activatedFeaturesNameList);

                        RegistryKey toolsRegistryKey = RegistryUtils.GetInstalledToolsRegistryKey();
                        foreach (var product in activatedProducts)
                        {
                            RegistryUtils.CreateUpdateValueKey(toolsRegistryKey, RegistryUtils.TransformGuidToHexBasedString(product.Guid), "1");
                            SetAppActivationStatus(product);
                        }

                        activatedProducts.RemoveDuplicateProducts();

                        _eventAggregator.GetEvent<RecentlyInstalledFeaturesEvent>().Publish(new RecentlyInstalledFeaturesPayload()
                        {
                            RecentlyInstalledFeatures = activatedProducts
                        });

                        // When no product matched the key, each activated feature name is looked
                        // up as an app short name, and every app found is wrapped in its own
                        // product by the apps view model.
                        if (activatedProducts.Count == 0)
                        {
                            foreach (var feature in activatedFeaturesNameList)
                            {
                                var apps = _allAppsRepository.AllProducts.GetAppsByAppShortNames(new List<string>() { feature });

                                if (apps != null && apps.Count > 0)
                                {
                                    foreach (var app in apps)
                                    {
                                        var prod = _appsViewModel.CreateProductFromSingleApp(app);

                                        activatedProducts.Add(prod);
                                    }
                                }
                            }
                        }

                        // Legacy features are activated names that match no single app's
                        // AppShortNameInternal after lowercasing. For example, "ABC" is compared
                        // as "abc". Their names are added to the success text even though nothing
                        // is installed for them.
                        var legacyFeaturesList = activatedFeaturesNameList.FindAll(f => !_allAppsRepository.AllProducts.GetSingleApps(false).Any(a => a.AppShortNameInternal == f.ToLower()));
                        if (activatedProducts.Count != 0)
                        {
                            List<string> activatedProductNames = new List<string>();
                            List<string> activatedProductFeaturesGuids = new List<string>();
                            activatedProducts.ForEach(n => activatedProductNames.Add(n.Name));
                            foreach (var prod in activatedProducts)
                            {
                                prod.Features.ForEach(n => activatedProductFeaturesGuids.Add(n.Guid.ToLower()));
                            }

                            // The restart notice is added when any feature GUID of any activated
                            // product appears in _restartRequiredFeaturesGuidsList. When only
                            // legacy features were activated, the message never carries the
                            // notice; when neither kind exists, message stays empty.
                            bool isRestartRequired = _restartRequiredFeaturesGuidsList.Any(x => activatedProductFeaturesGuids.Any(f => f == x));

                            if (legacyFeaturesList.Count != 0)
                            {
                                activatedProductNames.AddRange(legacyFeaturesList);
                            }

                            message = GenerateSucessFullActivationMessage(activatedProductNames, isRestartRequired);
                        }
                        else if (legacyFeaturesList != null && legacyFeaturesList.Count > 0)
                        {
                            message = GenerateSucessFullActivationMessage(legacyFeaturesList, false);
                        }

                        // One product gets the per-feature dialog and several get the all-features
                        // dialog. The flow waits for the dialog to close before the download
                        // overlay replaces it.
                        if (activatedProducts.Any() && activatedProducts.Count == 1)
                        {
                            await AskForDownloadFeatureList(activatedProducts[0]);
                        }
                        else if (activatedProducts.Any())
                        {
                            await AskForDownloadAllFeaturesList(activatedProducts);
                        }

                        ModalContentModel = ModalContentUtilities.ShowDownloadProgressBar();

                        // A null result from the download is handled as cancellation: the
                        // activation view and product lists are refreshed and the overlay is
                        // hidden, with no success message.
                        var downloadedApps = await _appDownloader.DownloadMultipleProducts(activatedProducts.ToList());

                        if (downloadedApps != null)
                        {
                            ShowProgress(MuiHelper.TranslateText("messageInstalling", "Installing..."));

                            // Installation and ReloadAllProducts run on a pool thread. The success
                            // message is shown only when InstallMultipleProducts returns a
                            // non-null result; otherwise the overlay is simply hidden.
                            await Task.Run(() =>
                            {
                                if (_appInstaller.InstallMultipleProducts(activatedProducts) != null)
                                {
                                    installationSuccess = true;
                                    ReloadAllProducts();
                                }
                            });

                            if (installationSuccess)
                            {
                                ModalContentModel = ModalContentUtilities.ShowMessage(message);
                            }
                            else
                            {
                                HideModalContent();
                            }
                        }
                        else
                        {
                            ShowProgress(MuiHelper.TranslateText("messageCancelling", "Cancelling..."));
                            await Task.Run(() =>
                            {
                                RefreshActivationViewModel();
                                ReloadAllProducts();
                            });
                            HideModalContent();
                        }

                        // After a successful single-product install, the product is looked up
                        // again from the reloaded lists. A root product is added to the recent
                        // list and opened in its detail page; anything else, including a failed
                        // lookup, returns to the apps list.
                        if (activatedProducts.Count == 1 & installationSuccess)
                        {
                            try
                            {
                                var reloadedProduct = _appsViewModel.GetProductByName(activatedProducts[0].Guid, activatedProducts[0].Name, activatedProducts[0].AppShortName);

                                if (reloadedProduct.IsRootProduct)
                                {
                                    _recentProductsViewModel.AddPackToRecentlyUsedPacks(reloadedProduct.Guid, reloadedProduct.Name, reloadedProduct.AppShortName);
                                    CurrentViewModel = new ProductDetailViewModel(null, reloadedProduct, null, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel,
                                        _revitToolbarController, _recentProductsViewModel);
                                }
                                else
                                {
                                    CurrentViewModel = _appsViewModel;
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggerInternal.WriteLine("ErrId:a72ff14eb5644c268ea5380f9c2a4453\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
                                CurrentViewModel = _appsViewModel;
                            }
                        }
                        else if (activatedProducts.Count > 1 & installationSuccess)
                        {
                            CurrentViewModel = _appsViewModel;
                        }
                    }
                    else
                    {
                        LoggerInternal.WriteLine("MAIN: 0 features activated");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:fd9071886d994f37adbe050cc832dcda" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
                ModalContentModel = ModalContentUtilities.ShowMessage(String.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), ex.Message));
            }

            // This line sits after the catch, so the reactivation flag is cleared on success, on
            // failure, and on the critical-update path.
            _isReactiveted = false;
        }

        /// <summary>
        /// Joins names with "," and no space, then strips trailing CR, LF, commas and spaces. For
        /// example, ["A", "B "] gives "A,B", then "A,B successfully activated.", with a second line
        /// appended when a restart is required.
        /// </summary>
        private string GenerateSucessFullActivationMessage(IEnumerable<string> activatedProducts, bool isRestartRequired)
        {
            string productNamesConcatenated = string.Join(",", activatedProducts);
            productNamesConcatenated = productNamesConcatenated.TrimEnd(new char[] { '\r', '\n', ',', ' ' });
            string message = "";
            message += _isReactiveted ? string.Format(MuiHelper.TranslateText("messageSuccessfullyReactivated", "{0} successfully reactivated."), productNamesConcatenated) :
                string.Format(MuiHelper.TranslateText("messageSuccessfullyActivated", "{0} successfully activated."), productNamesConcatenated);

            if (isRestartRequired)
            {
                message += $"\n{MuiHelper.TranslateText("labelRevitRestartRequired", "Revit restart is required")}";
            }

            return message;
        }

        /// <summary>
        /// Resolves the product by GUID and name, falling back to the event's product group. When a
        /// single feature was requested, product.Features is replaced by just that feature (if it
        /// is found), so only it is installed. A product detail page hides its web browser while
        /// the feature dialog is open.
        /// </summary>
        private async Task DownloadAndInstallSingleProductAsync(DownloadAndInstallSingleProductEventArgs args)
        {
            var product = _appsViewModel.GetProductByName(args.ProductGuid, args.ProductName);

            if (product == null && args.ProductGroup != null)
            {
                product = _appsViewModel.GetProductByName(args.ProductGroup.Guid);

                if (args.ProductFeature != null)
                {
                    List<AppModel> feature = product.Features.Where(x => x.Name == args.ProductFeature.Name).ToList();

                    if (feature.Any())
                    {
                        product.Features = feature;
                    }
                }
            }

            if (CurrentViewModel is ProductDetailViewModel)
            {
                (CurrentViewModel as ProductDetailViewModel).WebBrowserVisible = false;
            }

            await AskForDownloadFeatureList(product);

            if (CurrentViewModel is ProductDetailViewModel)
            {
                (CurrentViewModel as ProductDetailViewModel).WebBrowserVisible = true;
            }

            // Activation status is refreshed on the first product containing the chosen features'
            // short names. When there is none, the event's product group is used, and failing that
            // the product itself.
            var productForActivation = _allAppsRepository.AllProducts.GetProductsByAppShortNames(product?.Features.Select(s => s.AppShortName)).FirstOrDefault();

            if (productForActivation == null && args.ProductGroup != null)
            {
                productForActivation = args.ProductGroup;
            }

            if (productForActivation == null)
            {
                productForActivation = product;
            }

            SetAppActivationStatus(productForActivation);

            // A whole-group request, with no single feature, records the group on a product that
            // has no groups yet, before the install runs.
            if (args.ProductGroup != null && args.ProductFeature == null && product != null)
            {
                if (product.ProductGroups == null || product.ProductGroups?.Count == 0)
                {
                    product.ProductGroups = new List<ProductModel> { args.ProductGroup };
                }
            }

            await DownloadAndInstallSingleProductInternalAsync(product, args.ProductFeature, false);
        }

        /// <summary>
        /// Installs one product, downloading first unless every feature is already installed. Once
        /// installation succeeds, it reloads the lists, reports any restart needed, loads generic
        /// add-ins, and creates toolbars. Failures are logged and shown in a Windows Forms message
        /// box with the full exception text.
        /// </summary>
        private async Task DownloadAndInstallSingleProductInternalAsync(ProductModel product, AppModel feature, bool isAutoInstall)
        {
            List<AppModel> installedApps;

            try
            {
                
                // With a feature given, the messages name that feature; otherwise they name the
                // product.
                string productToInstallName = feature == null ? product.Name : feature.Name;

                var message = string.Empty;

                var installMessage = String.Format(MuiHelper.TranslateText("messageDoYouWantToInstall", "Do you want to install {0}?"), productToInstallName);


                if (!isAutoInstall)
                {
                    // For HolixaForRevit, the "no longer supported" text is chosen when the
                    // external tool is not installed for the current host version but a feature
                    // with that GUID has a status other than NotInstall. Every other case uses the
                    // plain install question.
                    if (product.Guid == AppGuid.HolixaForRevit)
                    {
                        if (!ExternalToolExtension.IsExternalToolInstalled(ExternalTool.HolixaForRevit, AppInstallConstants.CurrentRevitVersion))
                        {
                            if (product.Features.Any(f => (f.Guid == AppGuid.HolixaForRevit) && (f.AppInstallStatus != AppStoreStatus.NotInstall)))
                            {
                                message = string.Format(MuiHelper.TranslateText("messageVersionNoLongerSupported", "This version of {0} is no longer supported.\n Would you like to install a new version of {0}?"), productToInstallName);
                            }
                            else
                            {
                                message = installMessage;
                            }
                        }
                        else
                        {
                            message = installMessage;
                        }
                    }
                    else
                    {
                        message = installMessage;
                    }
                }

                var confirmation = true;

                installedApps = new List<AppModel>();

                if (confirmation)
                {
                    bool installationSuccess = false;
                    // A download is needed when any feature is not installed, or when the product
                    // has a HolixaForRevit feature and the external tool is absent. Otherwise the
                    // features are reinstalled straight away without downloading.
                    if (!product.Features.All(a => a.IsInstalled()) || product.Features.Any(f => (f.Guid == AppGuid.HolixaForRevit) && (!ExternalToolExtension.IsHolixaVELRIVIAExternalInstalled())))
                    {
                        ModalContentModel = ModalContentUtilities.ShowDownloadProgressBar();

                        if (_appDownloader == null)
                        {
                            _appDownloader = new AppDownloader(_eventAggregator);
                        }

                        var downloadedApps = await _appDownloader.DownloadSingleProduct(product, isAutoInstall);


                        // A null or empty download result skips installation, so
                        // installationSuccess stays false and the failure branch below runs.
                        if (downloadedApps != null && downloadedApps.Count != 0)
                        {
                            ShowProgress(MuiHelper.TranslateText("messageInstalling", "Installing..."));
                            await Task.Run(() =>
                            {
                                // The page is switched to the apps list from the pool thread
                                // before InstallProduct runs. A non-null result counts as success
                                // and triggers a refresh of the activation view and all product
                                // lists.
                                CurrentViewModel = _appsViewModel;

                                installedApps = _appInstaller.InstallProduct(product);
                                if (installedApps != null)
                                {
                                    installationSuccess = true;
                                    RefreshActivationViewModel();
                                    ReloadAllProducts();
                                }
                            });
                        }
                    }
                    else
                    {
                        ShowProgress(MuiHelper.TranslateText("messageInstalling", "Installing..."));
                        await Task.Run(() =>
                        {
                            try
                            {
                                if (_appInstaller == null)
                                {
                                    _appInstaller = new AppInstaller(_eventAggregator, _registryController);
                                }
                                installedApps = _appInstaller.InstallProduct(product);

                                if (installedApps != null)
                                {
                                    installationSuccess = true;
                                    RefreshActivationViewModel();
                                    ReloadAllProducts();
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggerInternal.WriteLine("ErrId:583caaec0aa54c0384f62c78cda81e97" + "\nUnexpected error occurred\ninstall task", ex, LoggerInternal.MessageTypes.Error);
                                System.Windows.Forms.MessageBox.Show(ex.ToString(), "install task");
                            }
                        });
                    }

                    // The product is looked up again after ReloadAllProducts so that the feature
                    // states used below reflect the install. The lookup is by GUID, name and short
                    // name.
                    var reloadedProduct = _appsViewModel.GetProductByName(product.Guid, product.Name, product.AppShortName);

                    if (installationSuccess)
                    {
                        try
                        {
                            // Auto-installs, which come from the startup trial path, skip the
                            // success message and restart check, but still get toolbars and the
                            // RecentlyInstalled flag.
                            if (!isAutoInstall)
                            {
                                message = String.Format(MuiHelper.TranslateText("messageSucessfullyInstalled", "{0} was sucessfully installed."), productToInstallName);
                                var isRestartRequired = false;

                                // TrialCommercial features that are generic tools take their
                                // restart flag from GenericToolsProvider and have their add-in
                                // loaded now. Other features need a restart when their lowercased
                                // GUID is in the restart list. The loop stops at the first feature
                                // that sets the flag.
                                foreach (AppModel appModel in reloadedProduct.Features)
                                {
                                    if (isRestartRequired)
                                    {
                                        break;
                                    }

                                    if (appModel.AppCommerceType == AppCommercialType.TrialCommercial)
                                    {
                                        GenericToolsProvider toolProvider = new GenericToolsProvider(appModel);
                                        if (toolProvider.IsToolGeneric())
                                        {
                                            if (!isRestartRequired)
                                            {
                                                isRestartRequired = toolProvider.RestartAfterInstallRequired;
                                            }
                                            LoadGenericToolAddin(appModel, toolProvider.AddinName);
                                        }
                                    }
                                    else if (_restartRequiredFeaturesGuidsList.Any(x => x == appModel.Guid.ToLower()))
                                    {
                                        isRestartRequired = true;
                                    }
                                }

                                if (isRestartRequired)
                                {
                                    message += $"\n{MuiHelper.TranslateText("labelRevitRestartRequired", "Revit restart is required")}";
                                }

                                ModalContentModel = ModalContentUtilities.ShowMessage(message);
                            }

                            CurrentViewModel = _appsViewModel;

                            // Every reloaded feature is marked RecentlyInstalled. Installed
                            // features that ask for a toolbar get one, and a toolbar failure is
                            // logged without stopping the loop.
                            foreach (var app in reloadedProduct.Features)
                            {
                                app.RecentlyInstalled = true;

                                if (app.IsInstalled() && app.CreateRevitToolbar)
                                {
                                    try
                                    {
                                        CreateToolbar(app);
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggerInternal.WriteLine("ErrId:4cecb6c409fe4170bde808b2b8b63205" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerInternal.WriteLine("ErrId:acd99f2b4af94de68aa01b7c878e8de9" + "\nUnexpected error occurred\nafter install success", ex, LoggerInternal.MessageTypes.Error);
                            System.Windows.Forms.MessageBox.Show(ex.ToString(), "after install success");
                        }
                    }
                    else
                    {
                        // On failure, a product with any feature other than HolixaForRevit shows
                        // "Installation error". A product with only that feature and with the
                        // external tool now present is reported as installed with the restart
                        // notice. The failure is logged in every case.
                        if (product.Features.Any(x => x.Guid != AppGuid.HolixaForRevit))
                        {
                            ShowErrorMessage(new ErrorOccuredEventArgs() { Message = "Installation error" });
                        }
                        else if (ExternalToolExtension.IsHolixaVELRIVIAExternalInstalled())
                        {
                            message = String.Format(MuiHelper.TranslateText("messageSucessfullyInstalled", "{0} was sucessfully installed."), productToInstallName);

                            message += $"\n{MuiHelper.TranslateText("labelRevitRestartRequired", "Revit restart is required")}";

                            ModalContentModel = ModalContentUtilities.ShowMessage(message);
                        }

                        LoggerInternal.WriteLine($"ErrId:a00cefd838f7439990543e86941d9b86\n" + $"installationSuccess = {installationSuccess}" + "\nUnexpected error occurred\nInstallation error");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:f94e272283634a609aeff86713a7f8d9" + "\nUnexpected error occurred\nMain install", ex, LoggerInternal.MessageTypes.Error);
                System.Windows.Forms.MessageBox.Show(ex.ToString(), "Main install");
            }
        }

        /// <summary>
        /// ProductToUpdate takes precedence over ProductsToUpdate. The single path shows a
        /// restart-reminder message and reopens the product's detail page. The multiple path lists
        /// one "updated" line per product and returns to the apps list. Both show a generic error
        /// message on failure.
        /// </summary>
        private async Task UpdateProductsAsync(StartUpdateEventArgs args)
        {
            if (args.ProductToUpdate != null)
            {
                ProductModel product = args.ProductToUpdate;
                var updateResult = await UpdateProductInternalAsync(product);

                if (updateResult)
                {
                    string message = string.Format(MuiHelper.TranslateText("messageToolSucessfullyUpdated", "{0} was sucessfully updated.\n\nPlease restart Revit to start using the updated version."), product.Name);

                    ModalContentModel = ModalContentUtilities.ShowMessage(message);
                    ReloadAllProducts();

                    var reloadedProduct = _appsViewModel.GetProductByName(product.Guid, product.Name, product.AppShortName);
                    try
                    {
                        CurrentViewModel = new ProductDetailViewModel(null, reloadedProduct, null, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel, 
                            _revitToolbarController, _recentProductsViewModel);
                    }
                    catch (Exception ex)
                    {
                        LoggerInternal.WriteLine("ErrId:843d368e4a3d492b82158af79ca961c3" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
                        CurrentViewModel = _appsViewModel;
                    }
                }
                else
                {
                    LoggerInternal.WriteLine("ErrId:89aaeed7b9154e02be18611c59d1b1ca" + "\nUnexpected error occurred");
                    ModalContentModel = ModalContentUtilities.ShowMessage("Unexpected error occurred.");
                }
            }
            else if (args.ProductsToUpdate != null)
            {
                var products = args.ProductsToUpdate;
                var message = "";

                var updateResult = await UpdateMultipleProductsInternalAsync(products);

                if (updateResult)
                {
                    foreach (var product in products)
                    {
                        message += string.Format(MuiHelper.TranslateText("messageSuccessfullyUpdatedWithoutVersion", "{0} was sucessfully updated."), product.Name) + Environment.NewLine;
                    }

                    ModalContentModel = ModalContentUtilities.ShowMessage(message);

                    ReloadAllProducts();
                    CurrentViewModel = _appsViewModel;
                }
                else
                {
                    LoggerInternal.WriteLine("ErrId:d2048aa9f346427595554921d5942f90" + "\nUnexpected error occurred");
                    ModalContentModel = ModalContentUtilities.ShowMessage("Unexpected error occurred.");
                }
            }
        }

        /// <summary>
        /// Updates one product: it aligns version hashes with the store, downloads with the update
        /// flag, and installs the update. It returns true only when InstallProductUpdate returns as
        /// many apps as were downloaded; for example, 3 downloaded and 2 installed returns false.
        /// Exceptions show a message and return false.
        /// </summary>
        private async Task<bool> UpdateProductInternalAsync(ProductModel product)
        {
            try
            {
                bool result = false;

                // The store product is matched by Name only. Only features that are activated or
                // free and marked NeedsToBeUpdated have their hash replaced.
                ProductModel appProductWithUptatedHash = _appStoreRepo.GetAllProducts().ToList().Find(x => x.Name == product.Name);

                // TO AVOID PROBLEM WITH DIFFERENCES WITH VERSION BETWEEN LOCAL APP AND STORE APP WE SET VALUES AS ON PROUCTS FROM DATABASE
                foreach (var app in product.Features.Where(a => (a.IsAppActivated || a.AppCommerceType == AppCommercialType.Free) && a.AppInstallStatus == AppStoreStatus.NeedsToBeUpdated))
                {
                    var appfromActualDatabase = appProductWithUptatedHash.Features.Find(f => f.Guid == app.Guid);
                    app.VersionHash = appfromActualDatabase.VersionHash;
                }

                SetAppActivationStatus(product);

                ModalContentModel = ModalContentUtilities.ShowDownloadProgressBar();
                var downloadedApps = await _appDownloader.DownloadSingleProduct(product, false, true);

                if (downloadedApps != null && downloadedApps.Count != 0)
                {
                    ShowProgress(MuiHelper.TranslateText("messageUpdating", "Updating..."));
                    await Task.Run(() =>
                    {
                        var installedApps = _appInstaller.InstallProductUpdate(product);

                        if (installedApps != null)
                        {
                            if (installedApps.Count == downloadedApps.Count)
                            {
                                result = true;
                            }
                        }
                    });
                }

                return result;
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:e96f743769fd474b9498de97c7d0bb81" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);

                ModalContentModel = ModalContentUtilities.ShowMessage(String.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), ex.Message));

                return false;
            }
        }

        /// <summary>
        /// Downloads the updates for all products first, then installs them in one call. Products
        /// sharing a feature download it once. The method returns true only when the downloaded and
        /// installed sets match by GUID.
        /// </summary>
        private async Task<bool> UpdateMultipleProductsInternalAsync(IEnumerable<ProductModel> products)
        {
            bool result = false;

            List<AppModel> downloadedApps = new List<AppModel>();
            ModalContentModel = ModalContentUtilities.ShowDownloadProgressBar();
            List<ProductModel> productList = products.ToList();

            foreach (var product in productList)
            {
                try
                {
                    // The store product is matched by Name or by Guid here, which is looser than
                    // the single-product path.
                    ProductModel appProductWithUptatedHash = _appStoreRepo.GetAllProducts().ToList().Find(x => x.Name == product.Name || x.Guid == product.Guid);

                    // TO AVOID PROBLEM WITH DIFFERENCES WITH VERSION BETWEEN LOCAL APP AND STORE APP WE SET VALUES AS ON PROUCTS FROM DATABASE
                    foreach (var app in product.Features.Where(a => (a.IsAppActivated || a.AppCommerceType == AppCommercialType.Free) && a.AppInstallStatus == AppStoreStatus.NeedsToBeUpdated))
                    {
                        var appfromActualDatabase = appProductWithUptatedHash.Features.Find(f => f.Guid == app.Guid);
                        app.VersionHash = appfromActualDatabase.VersionHash;
                    }

                    SetAppActivationStatus(product);

                    // A product is downloaded only if some of its updatable features are not yet
                    // in downloadedApps. For example, with P1 {a, b} and P2 {b, c}, P2 is still
                    // downloaded for c, and b is not added a second time.
                    if (!product.Features.Where(a => (a.IsAppActivated || a.AppCommerceType == AppCommercialType.Free) && a.AppInstallStatus == AppStoreStatus.NeedsToBeUpdated)
                        .All(p => downloadedApps.Any(a => a.Guid == p.Guid)))
                    {
                        var downloadedSingleProductApps = await _appDownloader.DownloadSingleProduct(product, false, true);

                        // A null download result stops the loop. The products not yet processed
                        // add nothing, so the count check below normally fails and no install
                        // runs.
                        if (downloadedSingleProductApps == null)
                        {
                            break;
                        }

                        foreach (var app in downloadedSingleProductApps)
                        {
                           
                            try
                            {
                                if (!downloadedApps.Any(a => a.Guid == app.Guid) && app.AppInstallStatus == AppStoreStatus.NeedsToBeUpdated)
                                {
                                    downloadedApps.Add(app);                                      
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggerInternal.WriteLine($"ErrId:10c4949ffdca4e0a92626eecdda47e80" + $"\nUnexpected error occurred" +
                                    $"\nApp: {app.Name} thrown exception" , ex, LoggerInternal.MessageTypes.Error);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine("ErrId:94916d76a28048379cec98ebe6116a7b" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
                    
                    ModalContentModel = ModalContentUtilities.ShowMessage("Update download for " + product.Name + " failed. Error message: " + ex.Message);
                    // Any exception while preparing or downloading one product ends the whole
                    // update at once, showing which product failed.
                    return false;
                }

                LoggerInternal.WriteLine($"MessageId:19a7ec82d03f420da04ee4e0e0abb42f\n" +
                $"DowloadedApps list:\n {string.Join("\n", downloadedApps.Select(x => x.Name))}");
            }

            LoggerInternal.WriteLine($"MessageId:bc72e485081c4e9b8f4e0a356c411127\n" +
                $"Full Products to update list:\n {string.Join("\n", productList.SelectMany(f => f.Features.Where(a => a.IsAppActivated)).Select (x => x.Name + " | comm type:" + x.AppCommerceType.ToString() + " | appStatus:" + x.AppInstallStatus.ToString()))}");

            // Updatable features across all products, deduplicated by GUID by keeping the first
            // per group. Installation proceeds only when this count equals the number of
            // downloaded apps, so every expected update must have been downloaded.
            var appsToUpdate = productList.SelectMany(f => f.Features.Where(a =>
            (a.IsAppActivated || a.AppCommerceType == AppCommercialType.Free) && a.AppInstallStatus == AppStoreStatus.NeedsToBeUpdated))
            .GroupBy(x => x.Guid).Select(t => t.First()).ToList();

            LoggerInternal.WriteLine($"MessageId:1420a1634a10414b8c3e4d32cb4d0845\n" +
                $"Apps to update list:\n {string.Join("\n", appsToUpdate.Select(x => x.Name + " | comm type:" + x.AppCommerceType.ToString() + " | appStatus:" + x.AppInstallStatus.ToString()))}");

            if (downloadedApps.Count == appsToUpdate.Count)
            {
                ShowProgress(MuiHelper.TranslateText("messageUpdating", "Updating..."));

                await Task.Run(() =>
                {
                    var installedApps = _appInstaller.InstallMultipleProductUpdates(productList);

                    // result becomes true when every installed GUID was downloaded and every
                    // downloaded GUID was installed.
                    if (installedApps != null && installedApps.All(a => downloadedApps.Any(t => a.Guid == t.Guid) && downloadedApps.All(c => installedApps.Any(f => f.Guid == c.Guid))))
                    {
                        result = true;
                    }
                });
            }
            else
            { 
                    LoggerInternal.WriteLine($"MessageId:9795df7c5f0e4ebb9a019c3a29e72bcd" +
                    $"\ndownloadedApps.Count  {downloadedApps.Count} not equal appsToUpdate.Count  {appsToUpdate.Count}");
            }

            return result;
        }

        private void CreateToolbar(AppModel app)
        {
            _revitToolbarController.CreateToolbar(app);
        }

        private void HideToolbar(AppModel app)
        {
            _revitToolbarController.HideToolbar(app);
        }

        /// <summary>
        /// Delegates to _registryController.SetAppForUninstall. An exception is logged rather than
        /// rethrown, so one failing feature does not stop the callers' loops over the remaining
        /// features.
        /// </summary>
        private void UninstallApp(AppModel appToUninstall, ProductModel product)
        {
            try
            {
                _registryController.SetAppForUninstall(appToUninstall, product);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:8a75b76ec06f4508b52317ff98752d21" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
            }
        }

        /// <summary>
        /// Runs from the constructor. For each distinct feature of the installed products,
        /// UninstallAppController removes it only when _registryController.UninstallApp returns
        /// true for it. Any exception ends the pass without a message.
        /// </summary>
        private void UninstallDelayedApps()
        {

            try
            {
                UninstallAppController uninstallAppController = new UninstallAppController(_installedAppRepo, _eventAggregator);
                foreach (AppModel appToDelete in _installedAppRepo.GetAllProducts().SelectMany(f => f.Features).Distinct())
                {
                    if (_registryController.UninstallApp(appToDelete))
                    {
                        uninstallAppController.UninstallApp(appToDelete.Guid);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same pattern as AskForForConfirmationAsync below, but with the deactivation-styled
        /// dialog.
        /// </summary>
        private async Task<bool> AskForForDeactivationConfirmationAsync(string msg)
        {
            ModalContentModel = ModalContentUtilities.ShowDeactivationMessage(msg);
            return await ModalContentUtilities.GetYesNoResult(ModalContentModel);
        }

        /// <summary>
        /// Deactivation needs the server, and the warning is shown both in the overlay and in a WPF
        /// message box. After the user confirms, the licenses are deactivated, recent-list entries
        /// are updated, and the user is optionally asked to uninstall the installed products that
        /// lost their license. A null result from Deactivate ends the flow with no message.
        /// </summary>
        private async Task DeactivateLicensesAsync()
        {
            if (!InternetConnectionService.ServerConnectionAvailable())
            {
                LoggerInternal.WriteLine("ErrId:9e8dd1b4c7ab4a3196d6ad52d4253190" + "\nInternet connection is required for license deactivation.");
                string message = MuiHelper.TranslateText("messageInternetRequiredForDeactivation", "Internet connection is required for license deactivation.");
                ModalContentModel = ModalContentUtilities.ShowMessage(message);
                MessageBox.Show(message, MuiHelper.TranslateText("captionFailed", "Failed"),
                 MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string deleteLicenseMsg = $"{MuiHelper.TranslateText("messageDeleteLicense", "Are you sure you want to remove this license?")}";

            if (!await AskForForDeactivationConfirmationAsync(deleteLicenseMsg))
            {
                return;
            }

            try
            {
                var deactivatedFeatures = _activationViewModel.Deactivate();

                if (deactivatedFeatures != null)
                {
                    List<ProductModel> deactivatedProducts = _allAppsRepository.AllProducts.GetProductsFromLicKeyWithCompleteListOfFeatures(deactivatedFeatures);
                    deactivatedProducts.RemoveDuplicateProducts();

                    // A product of type Product that appears in another deactivated product's
                    // ProductGroups is removed from the list. For example, with [Pack, ToolA]
                    // where ToolA belongs to Pack, only ToolA remains, and Pack is refreshed
                    // through ToolA's group loop below.
                    var deactivatedProductGroups = deactivatedProducts.Where(p => p.Type == ProductType.Product
                    && deactivatedProducts.Any(a => a.ProductGroups.Any(g => g.Name == p.Name))).ToList();

                    if (deactivatedProducts != null)
                    {
                        deactivatedProducts.RemoveAll(a => deactivatedProductGroups.Any(g => g.Name == a.Name));
                    }

                    foreach (var act in deactivatedProducts)
                    {
                        SetAppActivationStatus(act);
                        _recentProductsViewModel.RemovePackFromRecentlyUsedPacks(act.Guid, act.Name);
                        if (act.ProductGroups.Count != 0)
                        {
                            foreach (var pgroup in act.ProductGroups)
                            {
                                SetAppActivationStatus(pgroup);

                                // && binds tighter than ||. A group leaves the recent list when it
                                // is neither activated nor installed, or when it is a network
                                // license that is not installed.
                                if (!pgroup.IsAnyActivated() && !pgroup.IsInstalled() || pgroup.IsNetworkLicense() && !pgroup.IsInstalled())
                                {
                                    _recentProductsViewModel.RemovePackFromRecentlyUsedPacks(pgroup.Guid, pgroup.Name);
                                }
                            }
                        }
                    }

                    bool uninstall = false;
                    string confirmationMessage = "";
                    string productsToUninstallNames = "";
                    // Only installed products are offered for uninstall, and their names are
                    // joined with ", " with the trailing separator trimmed. When none are
                    // installed, no question is asked and uninstall stays false.
                    var productsToUninstall = deactivatedProducts.Where(p => p.IsInstalled()).ToList();

                    if (deactivatedProducts.Count != 0 && deactivatedProducts != null)
                    {
                        if (productsToUninstall.Count != 0)
                        {
                            productsToUninstall.ForEach(s => productsToUninstallNames += s.Name + ", ");
                            productsToUninstallNames = productsToUninstallNames.TrimEnd(new char[] { '\r', '\n', ',', ' ' });
                            confirmationMessage = string.Format(MuiHelper.TranslateText("messageDoYouWantToUninstall", "Do you want to uninstall")) + " " + productsToUninstallNames + "?";

                            uninstall = await AskForForConfirmationAsync(confirmationMessage);
                        }
                    }

                    List<AppModel> appsForUninstall = new List<AppModel>();

                    if (uninstall)
                    {
                        ShowProgress(MuiHelper.TranslateText("messageUninstalling", "Uninstalling..."));
                        // Uninstalling runs on a pool thread. Each installed feature is passed to
                        // UninstallApp once per product, and each feature GUID is collected once
                        // so its toolbar can be hidden afterwards, back on the calling thread.
                        await Task.Run(() =>
                        {
                            foreach (ProductModel product in productsToUninstall)
                            {
                                foreach (AppModel app in product.Features.ToList())
                                {
                                    if (app.IsInstalled())
                                    {
                                        var temp = app;
                                        UninstallApp(temp, product);

                                        if (!appsForUninstall.Any(c => c.Guid == app.Guid))
                                        {
                                            appsForUninstall.Add(temp);
                                        }
                                    }
                                }
                            }

                            ReloadAllProducts();

                            foreach (var product in productsToUninstall)
                            {
                                var releaodedproduct = _allAppsRepository.GetProductByName(product.Guid, product.Name, product.AppShortName);

                                _recentProductsViewModel.RemovePackFromRecentlyUsedPacks(product.Guid, product.Name);
                                if (releaodedproduct.ProductGroups.Count != 0)
                                {
                                    foreach (var pgroup in releaodedproduct.ProductGroups)
                                    {
                                        SetAppActivationStatus(pgroup);

                                        if (!pgroup.IsAnyActivated() && !pgroup.IsInstalled() || pgroup.IsNetworkLicense() && !pgroup.IsInstalled())
                                        {
                                            _recentProductsViewModel.RemovePackFromRecentlyUsedPacks(pgroup.Guid, pgroup.Name);
                                        }
                                    }
                                }
                            }
                        });
                    }

                    // The final message says "uninstalled" when the user agreed. Otherwise it says
                    // "deactivation complete" when at least one feature was deactivated, and
                    // "unexpected error" when the list was empty.
                    if (uninstall)
                    {
                        confirmationMessage = string.Format(MuiHelper.TranslateText("messageToolUninstalledSuccessfully", "{0} uninstalled successfully.\n\nTo completely remove, restart Revit."), productsToUninstallNames);
                    }
                    else if (deactivatedFeatures.Count > 0)
                    {
                        confirmationMessage = string.Format(MuiHelper.TranslateText("messageDeactivationComplete", "Product deactivation complete."));
                    }
                    else
                    {
                        LoggerInternal.WriteLine("ErrId:1a3d95e64d02470d9c5fa4d855bbeeaf" + "\nUnexpected error occurred");
                        confirmationMessage = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred"));
                    }

                    foreach (AppModel a in appsForUninstall)
                    {
                        HideToolbar(a);
                    }

                    ModalContentModel = ModalContentUtilities.ShowMessage(confirmationMessage);
                    CurrentViewModel = _appsViewModel;
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:436251664c1946639a5e8da40478f40e" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
                ModalContentModel = ModalContentUtilities.ShowMessage(String.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), ex.Message));
            }
        }

        /// <summary>
        /// A critical dock update blocks the trial request. Otherwise an empty progress screen is
        /// shown, and its reference is kept so the overlay is hidden afterwards only if the request
        /// left that same instance in place and the product is not BimaxonIcs.
        /// </summary>
        private async Task GetTrialCodeAsync(string productName, string productShortName, string productGuid)
        {
            if (_dockUpdateController.IsUpdateCritical)
            {
                ShowDockUpdateAvailable();
            }
            else
            {
                ShowProgress(String.Empty);
                var progress = ModalContentModel;
                LoggerInternal.WriteLine("MAIN: Before sending trial request");
                await _activationViewModel.SendTrialRequest(false);

                if (productGuid != AppGuid.BimaxonIcs && ModalContentModel == progress)
                {
                    HideModalContent();
                }
            }

        }

        /// <summary>
        /// Used only by the startup auto-trial path. When GetRegistrationFormResult yields false
        /// the method returns false without any request. Only a true result leads to the trial
        /// request, and ActivateAppsAsync runs only when a code was received.
        /// </summary>
        private async Task<bool> GetTrialCodeAndDoActivationAsync()
        {
            bool codeReceived = false;

            ModalContentModel = ModalContentUtilities.ShowRegistrationForm();
            var isRegistrationCancelled = await ModalContentUtilities.GetRegistrationFormResult(ModalContentModel);

            if (!isRegistrationCancelled)
            {
                return codeReceived;
            }

            codeReceived = await _activationViewModel.SendTrialRequest(true);
  
            if (codeReceived)
            {
                await _activationViewModel.ActivateAppsAsync();
            }

            return codeReceived;
        }

        /// <summary>
        /// Shows the feature-selection dialog for one product and completes when that dialog
        /// returns its list of names.
        /// </summary>
        private async Task<List<string>> AskForDownloadFeatureList(ProductModel product)
        {
            ModalContentModel = ModalContentUtilities.ShowDownloadFeatureList(product);
            return await ModalContentUtilities.GetInstallAppsListResult(ModalContentModel);
        }

        private async Task<List<string>> AskForDownloadAllFeaturesList(List<ProductModel> products)
        {
            ModalContentModel = ModalContentUtilities.ShowDownloadAllFeatures(products);
            return await ModalContentUtilities.GetInstallAppsListResult(ModalContentModel);
        }

        /// <summary>
        /// Replaces the overlay with a yes/no question and completes with the answer given on that
        /// same overlay instance.
        /// </summary>
        private async Task<bool> AskForForConfirmationAsync(string msg)
        {
            ModalContentModel = ModalContentUtilities.ShowYesNoMessage(msg);
            return await ModalContentUtilities.GetYesNoResult(ModalContentModel);
        }

        /// <summary>
        /// Reuses the existing apps view model and resets it to the "my products" view with all
        /// tools hidden. It assumes startup has already created that view model.
        /// </summary>
        private void LoadAppsViewModel()
        {
            _appsViewModel.LoadAllAppsView();
            _appsViewModel.AllToolsVisible = false;
            _appsViewModel.ShowMyProducts(null);
            CurrentViewModel = _appsViewModel;
        }

        /// <summary>
        /// Both message handlers log the text and show it in the overlay; they differ only in their
        /// log identifiers.
        /// </summary>
        private void ShowErrorMessage(ErrorOccuredEventArgs args)
        {
            LoggerInternal.WriteLine("ErrId:723a3b7baf3e447f90b347c578171359" + "\n" + args.Message);
            ModalContentModel = ModalContentUtilities.ShowMessage(args.Message);
        }

        private void ShowMessage(ShowMessageEventArgs args)
        {
            LoggerInternal.WriteLine("ErrId:60e305a5c2264f14987c854cfd4ea6d2" + "\n" + args.Message);
            ModalContentModel = ModalContentUtilities.ShowMessage(args.Message);
        }

        private void ShowProgress(string message)
        {
            ModalContentModel = ModalContentUtilities.ShowProgressBarWaiting(message);
        }

        private void HideModalContent()
        {
            ModalContentModel = ModalContentUtilities.HideModalContent();
        }

        /// <summary>
        /// Unlike OpenLicenseManager, this neither refreshes the activation view model nor switches
        /// it into license management before showing it.
        /// </summary>
        private void OpenActivationView()
        {
            PreviousViewModel = CurrentViewModel;

            CurrentViewModel = _activationViewModel;
        }

        /// <summary>
        /// Acts only when the free tool with GUID AppGuid.SmartBrowserFree is installed. The toggle
        /// command name is built from the assembly name; for example, "Tool.dll" gives
        /// "Tool.Commands.cSmartBrowserVisibilityToggle". OpenFreeSb is called twice with a 500 ms
        /// sleep that blocks the calling thread, and the detail view model is never shown.
        /// </summary>
        private void LoadFreeTool()
        {
            var freeTool = _installedAppRepo.GetInstalledApps().FirstOrDefault(x => x.Guid.ToLower() == AppGuid.SmartBrowserFree);

            if (freeTool != null)
            {
                var product = _appsViewModel.GetProductByName(AppGuid.SmartBrowserFree, name: AppName.SmartBrowserFree);
                var productInfo = new ProductDetailViewModel(null, product, null, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel, 
                    _revitToolbarController, _recentProductsViewModel, _dockLoadingSettingsProvider);

                DockableMenuItem smartBrowserItem = new DockableMenuItem();
                smartBrowserItem.AssemblyPath = freeTool.AssemblyLocation;
                smartBrowserItem.ClassName = smartBrowserItem.Name = freeTool.AssemblyName.Replace(".dll", string.Empty) + ".Commands.cSmartBrowserVisibilityToggle";
                smartBrowserItem.Enabled = true;
                smartBrowserItem.Text = freeTool.AppShortName;

                productInfo.OpenFreeSb(smartBrowserItem);
                Thread.Sleep(500);
                productInfo.OpenFreeSb(smartBrowserItem);
            }
        }

        /// <summary>
        /// After a free tool is activated, its first-open flag is saved and licenses are refreshed.
        /// A detail page then opens for the first product found: VelriviaApps, then VelriviaFree,
        /// then the activated tool itself.
        /// </summary>
        private void OpenFreeTool(FreeToolActivationCompleteEventArgs obj)
        {
            SaveFreeToolActivationStatus(obj.ActivatedFreeTool);

            _activationViewModel.ManageLicenses();

            var product = _appsViewModel.GetProductByName(AppGuid.VelriviaApps) ?? _appsViewModel.GetProductByName(AppGuid.VelriviaFree);
            
            if (product == null)
            {
                product = obj.ActivatedFreeTool;
            }

            if (product != null)
            {
                _recentProductsViewModel.AddPackToRecentlyUsedPacks(product.Guid, product.Name, product.AppShortName);
                CurrentViewModel = new ProductDetailViewModel(null, product, null, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel, 
                    _revitToolbarController, _recentProductsViewModel);
            }
            else
            {
                LoggerInternal.WriteLine($"ErrId:9ef4878d2a384d51943401e30ae9b594\nProduct was not found");
                ModalContentModel = ModalContentUtilities.ShowMessage(MuiHelper.TranslateText("messageCouldNotFindProduct", "Could not find the product."));
            }
        }

        /// <summary>
        /// Loads the settings, clears the first-open flag of the matching free tool, and saves. A
        /// name that matches none of the branches saves the settings unchanged.
        /// </summary>
        private void SaveFreeToolActivationStatus(ProductModel obj)
        {
            var dockSettings = _dockLoadingSettingsProvider.Load();

            if (obj.Name == AppName.SmartBrowserFree|| obj.Name == AppName.SmartBrowserFree)
            {
                dockSettings.SmartBrowserFreeOpenFirstTime = false;
            }
            else if (obj.Name == AppName.SmartSelect)
            {
                dockSettings.SmartSelectFreeOpenFirstTime = false;
            }
            else if (obj.Name == AppName.CutOpeningFree)
            {
                dockSettings.CutOpeningFreeOpenFirstTime = false;
            }

            _dockLoadingSettingsProvider.Save(dockSettings);
        }

        /// <summary>
        /// Requires PreviousViewModel to be set. Returning to the same page type, or leaving any
        /// page other than the activation page, ends on the apps list. Leaving the activation page
        /// rebuilds the previous product detail page or inactive-product page; any other previous
        /// type is reopened through SetCurrentViewModelByType.
        /// </summary>
        private void LoadPreviousView()
        {
            Type type = PreviousViewModel.GetType();

            if (CurrentViewModel.GetType() != type)
            {
                if (CurrentViewModel is Valdanix.DrareVan.Activation.ActivationViewModel && PreviousViewModel is ProductDetailViewModel)
                {
                    ProductDetailViewModel prev = PreviousViewModel as ProductDetailViewModel;
                    // A detail page opened from the license list, see OpenProductInfoWindow,
                    // returns to the apps list instead of being rebuilt.
                    if (prev.OpenedFromLicenseList)
                    {
                        CurrentViewModel = _appsViewModel;
                    }
                    else
                    {
                        List<string> productNameList = _appsViewModel.AllProducts.Select(s => s.Name).ToList();
                        productNameList.Add(MuiHelper.TranslateText("problemDescriptionOther", "Other"));
                        var collection = _activationViewModel.GetAllActiveLicenses();
                        if (prev.CurrentProduct != null)
                        {
                            // A free product that was not showing help or product info is rebuilt
                            // with the settings-provider overload. Otherwise the standard overload
                            // is used, the ParentProduct is copied, and the help data or info
                            // panel that was visible is restored.
                            if (prev.CurrentProduct.IsFree() && !(prev.CurrentTemplate is HelpAndSupportViewModel) && !prev.ProductInfoVisible)
                            {
                                CurrentViewModel = new ProductDetailViewModel(null, prev.CurrentProduct, null, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel, 
                                    _revitToolbarController, _recentProductsViewModel, _dockLoadingSettingsProvider);
                            }
                            else
                            {
                                ProductDetailViewModel productDetailViewModel = new ProductDetailViewModel(null, prev.CurrentProduct, null, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel,
                                    _revitToolbarController, _recentProductsViewModel);
                                productDetailViewModel.ParentProduct = prev.ParentProduct;
                                CurrentViewModel = productDetailViewModel;

                                if (prev.CurrentTemplate is HelpAndSupportViewModel)
                                {
                                    _eventAggregator.GetEvent<ShowHelpForProductEvent>().Publish(
                                        new ShowHelpForProductEventArgs()
                                        {
                                            ProductNameList = productNameList,
                                            ActiveLicenses = collection
                                        });
                                }

                                if (prev.ProductInfoVisible)
                                {
                                    productDetailViewModel.OpenProductInfo(null);
                                }
                            }
                        }
                        else
                        {
                            // With no product, the help-and-support page is rebuilt from every
                            // product name plus "Other". This list has none of the filtering,
                            // sorting or "-" prefixes used in SetCurrentViewModelByType.
                            CurrentViewModel = new ProductDetailViewModel(_eventAggregator, productNameList, collection, _recentProductsViewModel);
                        }
                    }
                }
                else if (CurrentViewModel is Valdanix.DrareVan.Activation.ActivationViewModel)
                {
                    if (PreviousViewModel is InactiveProductViewModel)
                    {
                        ProductModel inactiveProduct = (PreviousViewModel as InactiveProductViewModel).CurrentProduct;
                        CurrentViewModel = new InactiveProductViewModel(inactiveProduct, _dockUpdateController, _appStoreRepo, _eventAggregator, _activationViewModel);
                    }
                    else
                    {
                        SetCurrentViewModelByType(type);
                    }
                }
                else
                {
                    CurrentViewModel = _appsViewModel;
                }
            }
            else
            {
                CurrentViewModel = _appsViewModel;
            }
        }

        private void ShowDockUpdateAvailableCritical()
        {
            CurrentViewModel = _appsViewModel;

            ShowDockUpdateAvailable();
        }

        /// <summary>
        /// Fire-and-forget: nothing awaits or observes this task. The welcome page replaces the
        /// current page only when the fetched list is non-empty.
        /// </summary>
        private void ShowWelcomeWindow()
        {
            Task.Run(async () =>
            {
                WelcomeDataRepository welcomeData = new WelcomeDataRepository();

                List<string> welcomeDataCollection = await welcomeData.GetWelcomeDataAsync();

                if (welcomeDataCollection?.Any() == true)
                {
                    CurrentViewModel = new WelcomeViewModel(welcomeDataCollection, _eventAggregator, _dockLoadingSettingsProvider);
                }
            });
        }

        private void OpenSmartBrowserFree()
        {
            var product = _appsViewModel.GetProductByName(AppGuid.SmartBrowserFree, AppName.SmartBrowserFree, AppShortName.SmartBrowserFree);
            ProductDetailViewModel productInfo = new ProductDetailViewModel(null, product, null, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel,
                _revitToolbarController, _recentProductsViewModel, _dockLoadingSettingsProvider);

            CurrentViewModel = productInfo;
        }

        /// <summary>
        /// License-type entries are ignored. OpenedFromLicenseList is set so that LoadPreviousView
        /// later returns to the apps list rather than rebuilding this page.
        /// </summary>
        private void OpenProductInfoWindow(OpenProductDetailsFromActivationEventArgs args)
        {
            ProductModel product = args.Product;

            if (product.Type != ProductType.License)
            {
                SetAppActivationStatus(product);
                var productInfo = new ProductDetailViewModel(args.License, product, null, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel, 
                    _revitToolbarController, _recentProductsViewModel);
                productInfo.OpenProductInfo(null);
                productInfo.OpenedFromLicenseList = true;
                CurrentViewModel = productInfo;
            }
        }

        /// <summary>
        /// An empty installer path from DownloadDockUpdate hides the overlay without a message.
        /// After a successful install, the apps list is shown with the new version and
        /// DockUpdateAvailable is cleared. Any other exit code is shown as-is; for example, 1 gives
        /// "Update failed. Failure code - 1".
        /// </summary>
        private async Task UpdateDockToNewestVersion()
        {
            ModalContentModel = ModalContentUtilities.ShowDownloadProgressBar();

            string installerLocation = await _dockUpdateController.DownloadDockUpdate(_dockUpdateController.LatestDock.InstallerUrl);

            if (installerLocation != string.Empty)
            {
                try
                {
                    ShowProgress(MuiHelper.TranslateText("messageInstalling", "Installing..."));

                    bool installationSuccessful = false;

                    int installCompletionCode = 0;

                    await Task.Run(() =>
                    {
                        installCompletionCode = _dockUpdateController.InstallDockUpdate(installerLocation);
                        if (installCompletionCode == 0 || installCompletionCode == 3010 || installCompletionCode == 1641) // 3010, 1641: updated, a restart is required or was started
                        {
                            installationSuccessful = true;
                        }
                    });

                    if (installationSuccessful)
                    {
                        CurrentViewModel = _appsViewModel;
                        var stringMessage = string.Format(MuiHelper.TranslateText("messageDockUpdatedToVersion", "Contoso Dock Updated to version - {0}"), _dockUpdateController.LatestDock.Version) + "\n\n" + MuiHelper.TranslateText("messageRestartRevitToCompleUpdate", "Restart Revit to start using the updated version.");
                        ModalContentModel = ModalContentUtilities.ShowMessage(stringMessage);
                        _dockUpdateController.DockUpdateAvailable = false;
                    }
                    else
                    {
                        LoggerInternal.WriteLine($"ErrId:91e17bb179094331ba51bf3b00c7a777" + $"\nUpdate failed. Failure code - {installCompletionCode}");
                        ModalContentModel = ModalContentUtilities.ShowMessage($"{String.Format(MuiHelper.TranslateText("messageUpdateFailedCode", "Update failed. Failure code - {0}"), installCompletionCode.ToString())}");
                    }
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine("ErrId:4677a43ca0b840908450b891394e65dc" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
                    ModalContentModel = ModalContentUtilities.ShowMessage(String.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), ex.Message));
                }
            }
            else
            {
                HideModalContent();
            }
        }

        /// <summary>
        /// When the controller has not been created yet, the notice is shown as non-critical.
        /// </summary>
        private void ShowDockUpdateAvailable()
        {
            ModalContentModel = ModalContentUtilities.ShowDockUpdateMessage(_dockUpdateController?.IsUpdateCritical ?? false);
        }

        /// <summary>
        /// Asks which features to fetch (one product gets the per-feature dialog, several get the
        /// all-features dialog, none get no dialog), then downloads and installs them. A null
        /// download result is handled as cancellation. A single successful product opens the detail
        /// page of the product object from the event; every other outcome ends on the apps list.
        /// </summary>
        private async Task DownloadAndInstallMultipleProducts(DownloadAndInstallMultipleProductsEventArgs args)
        {
            List<ProductModel> productsToInstall = args.ProductsToInstall;
            bool installationSuccess = false;

            if (productsToInstall.Count == 1)
            {
                await AskForDownloadFeatureList(productsToInstall[0]);
            }
            else if (productsToInstall.Any())
            {
                await AskForDownloadAllFeaturesList(productsToInstall);
            }

            ModalContentModel = ModalContentUtilities.ShowDownloadProgressBar();

            var downloadedApps = await _appDownloader.DownloadMultipleProducts(productsToInstall.ToList());

            if (downloadedApps != null)
            {
                ShowProgress(MuiHelper.TranslateText("messageInstalling", "Installing..."));

                await Task.Run(() =>
                {
                    CurrentViewModel = _appsViewModel;

                    if (_appInstaller.InstallMultipleProducts(productsToInstall) != null)
                    {
                        installationSuccess = true;
                        ReloadAllProducts();
                    }
                });

                if (installationSuccess)
                {
                    foreach (var product in productsToInstall)
                    {
                        foreach (var app in product.Features)
                        {
                            app.RecentlyInstalled = true;

                            if (app.IsInstalled() && app.CreateRevitToolbar)
                            {
                                try
                                {
                                    CreateToolbar(app);
                                }
                                catch (Exception ex)
                                {
                                    LoggerInternal.WriteLine("ErrId:a011e39d5ee245fd82c7dd9496c8679e" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
                                }
                            }
                        }
                    }
                    ModalContentModel = ModalContentUtilities.ShowMessage("Installation sucessfull!");
                }
                else
                {
                    HideModalContent();
                }
            }
            else
            {
                ShowProgress(MuiHelper.TranslateText("messageCancelling", "Cancelling..."));
                await Task.Run(() =>
                {
                    RefreshActivationViewModel();
                    ReloadAllProducts();
                });
                HideModalContent();
            }

            if (productsToInstall.Count == 1 & installationSuccess)
            {
                try
                {
                    CurrentViewModel = new ProductDetailViewModel(null, productsToInstall[0], null, _installedAppRepo, _eventAggregator, _revitEventsController, _activationViewModel,
                        _revitToolbarController, _recentProductsViewModel);
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine("ErrId:8009e609-7d1d-40fb-bd16-f1238ea52cff" + "\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
                    CurrentViewModel = _appsViewModel;
                }
            }
            else
            {
                CurrentViewModel = _appsViewModel;
            }
        }

        /// <summary>
        /// After one confirmation, the toolbar of every listed feature is hidden, installed or not,
        /// and only installed features are uninstalled. This runs on the calling thread, unlike the
        /// uninstall in DeactivateLicensesAsync. The recent list is then pruned of the products and
        /// of groups left unused.
        /// </summary>
        private async Task UninstallMultipleProducts(UninstallMultipleProductsEventArgs args)
        {
            List<ProductModel> products = args.ProductsToUninstall;

            var confirmationMessage = MuiHelper.TranslateText("messageDoYouWantToUninstall", "Do you want to uninstall") + " " + MuiHelper.TranslateText("labelSelectedItems", "selected items") + "?";

            if (await AskForForConfirmationAsync(confirmationMessage))
            {
                ShowProgress(MuiHelper.TranslateText("messageUninstalling", "Uninstalling..."));

                foreach (ProductModel product in products)
                {
                    foreach (AppModel app in product.Features.ToList())
                    {
                        HideToolbar(app);
                        
                        if (app.IsInstalled())
                        {
                            UninstallApp(app, product);
                        }
                    }
                }

                ReloadAllProducts();

                foreach (var product in products)
                {
                    _recentProductsViewModel.RemovePackFromRecentlyUsedPacks(product.Guid, product.Name);
                    var releaodedproduct = _allAppsRepository.GetProductByName(product.Guid, product.Name, product.AppShortName);
                    if (releaodedproduct.ProductGroups.Count != 0)
                    {
                        foreach (var pgroup in releaodedproduct.ProductGroups)
                        {
                            if (!pgroup.IsAnyActivated() && !pgroup.IsInstalled() || pgroup.IsNetworkLicense() && !pgroup.IsInstalled())
                            {
                                _recentProductsViewModel.RemovePackFromRecentlyUsedPacks(pgroup.Guid, pgroup.Name);
                            }
                        }
                    }
                }

                CurrentViewModel = _appsViewModel;

                confirmationMessage = string.Format(MuiHelper.TranslateText("messageToolsUninstalledSuccessfully", "Selected tools were uninstalled successfully.\n\nTo completely remove, restart Revit."));
                ModalContentModel = ModalContentUtilities.ShowMessage(confirmationMessage);
            }
        }

        /// <summary>
        /// Handles a cancelled activation. An inactive-product page is rebuilt for the same product
        /// so it shows the current state, the activation page returns to license management, and
        /// any other page falls back to the apps list.
        /// </summary>
        private void ReloadInactiveProductViewModel()
        {
            if (CurrentViewModel is InactiveProductViewModel)
            {
                ProductModel inactiveProduct = (CurrentViewModel as InactiveProductViewModel).CurrentProduct;
				
                CurrentViewModel = new InactiveProductViewModel(inactiveProduct, _dockUpdateController, _appStoreRepo, _eventAggregator, _activationViewModel);
            }
            else if (CurrentViewModel is Valdanix.DrareVan.Activation.ActivationViewModel)
            {
                _activationViewModel.ManageLicenses();
            }
            else
            {
                CurrentViewModel = _appsViewModel;
            }
        }

        private void UpdateDockSettings()
        {
            OptionsController.WriteOptionsToRegister();
        }

        /// <summary>
        /// A HolixaForRevit product whose external tool is installed is not uninstalled here; the
        /// user is told to use Add or Remove programs instead. Otherwise the flow matches
        /// UninstallMultipleProducts for a single product.
        /// </summary>
        private async Task UninstallProduct(UninstallProductEventArgs args)
        {
            ProductModel product = args.Product;
            var confirmationMessage = MuiHelper.TranslateText("messageDoYouWantToUninstall", "Do you want to uninstall") + " " + product.Name + "?";

            if(product?.Guid == AppGuid.HolixaForRevit)
            {
                if (ExternalToolExtension.IsHolixaVELRIVIAExternalInstalled())
                {
                    confirmationMessage = String.Format(MuiHelper.TranslateText("messageUseAddRemovePrograms", "To uninstall {0} please use Add or Remove programs."), product.Name);
                    ModalContentModel = ModalContentUtilities.ShowMessage(confirmationMessage);
                    return;
                }
            }

            if (await AskForForConfirmationAsync(confirmationMessage))
            {
                ShowProgress(MuiHelper.TranslateText("messageUninstalling", "Uninstalling..."));

                foreach (AppModel app in product.Features.ToList())
                {
                    HideToolbar(app);
                    if (app.IsInstalled())
                    {          
                        UninstallApp(app, product);
                    }
                }

                ReloadAllProducts();

                _recentProductsViewModel.RemovePackFromRecentlyUsedPacks(product.Guid, product.Name);

                var releaodedproduct = _allAppsRepository.GetProductByName(product.Guid, product.Name, product.AppShortName);

                if (releaodedproduct.ProductGroups.Count != 0)
                {
                    foreach (var p in releaodedproduct.ProductGroups)
                    {
                        if (!p.IsAnyActivated() && !p.IsInstalled() || p.IsNetworkLicense() && !p.IsInstalled())
                        {
                            _recentProductsViewModel.RemovePackFromRecentlyUsedPacks(p.Guid, p.Name);
                        }
                    }
                }

                CurrentViewModel = _appsViewModel;

                confirmationMessage = string.Format(MuiHelper.TranslateText("messageToolUninstalledSuccessfully", "{0} was uninstalled successfully.\n\nTo completely remove, restart Revit."), product.Name);
                ModalContentModel = ModalContentUtilities.ShowMessage(confirmationMessage);
            }
        }

        private void AddToRecentlyUsedProducts(AddToRecentlyUsedProductsEventArgs args)
        {
            _recentProductsViewModel.AddPackToRecentlyUsedPacks(args.ProductGuid, args.ProductName, args.ProductAppShortName);
        }

        private void RefreshActivationViewModel()
        {
            _activationViewModel.Refresh(null);
        }

        private void StartFreeToolActivation(StartFreeToolActivationEventArgs args)
        {
            _activationViewModel.StartFreeToolRegistration(args);
        }

        /// <summary>
        /// Called from pool-thread tasks as well as directly. It reloads the merged repository,
        /// builds the apps view model if it is missing (with skipUpdate true), and recomputes
        /// NeedsUpdate, which reads _dockUpdateController without a null check.
        /// </summary>
        private void ReloadAllProducts()
        {
            _allAppsRepository.Reload();

            if (_appsViewModel == null)
            {
                LoadAppsViewModel(true);
            }

            _appsViewModel.LoadAllAppsView();

            NeedsUpdate = _appsViewModel.AllProducts.Any(a => a.NeedsUpdate()) ||
            _dockUpdateController.DockUpdateAvailable;

            // A new RecentProductsViewModel replaces the field on each reload. Pages built earlier
            // were given the previous instance.
            _recentProductsViewModel = new RecentProductsViewModel(_eventAggregator, _appsViewModel, _recentlyUsedAppsOrderProvider, _activationViewModel);
        }

        /// <summary>
        /// Activation state is kept by the activation view model. Every flow here goes through this
        /// wrapper before showing or installing a product, so the product's features carry current
        /// activation flags.
        /// </summary>
        private void SetAppActivationStatus(ProductModel product)
        {
            _activationViewModel.SetAppActivationStatus(product);
        }

        #endregion Methods
    }
}
