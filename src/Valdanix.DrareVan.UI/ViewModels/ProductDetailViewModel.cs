/*
 * Drives a product detail screen in a Revit add-in: it holds one ProductModel, which is either a
 * single app or a pack group of sub-products, and exposes bound flags and commands. User actions
 * become Prism events published on the shared IEventAggregator, such as install, uninstall,
 * borrow, release and navigation requests. The main constructor copies toolbar settings from the
 * installed-app repository, applies the license expiry date and reads borrow state from the
 * activation view model. For a pack group it then merges the features of installed, activated
 * sub-products into one list before choosing a notification and the template to show.
 * ParentProduct works as a one-level stack, so DisplayExpandedProductInfo and CloseProductInfo can
 * drill into a sub-product and back. OpenAppFeature loads a tool assembly by path and runs the
 * created object inside the Revit events controller's external event.
 */
using Ac.Dock.AppRemover;
using Ac.Licensing.Models;
using Valdanix.AppApi.Controllers.Interfaces;
using Valdanix.AppApi.Models.Menu;
using Valdanix.DockLicensing;
using Valdanix.DockUtilities;
using Valdanix.MsiAppInstaller.Models;
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Installation;
using Valdanix.DrareVan.Services.Installation.GenericTools;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.WebServices;
using Valdanix.DrareVan.UI.Controllers;
using Valdanix.DrareVan.UI.ViewModels.Notification;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Valdanix.DrareVan.UI.ViewModels
{
    /// <summary>
    /// Implements IViewModel so an instance can serve as its own CurrentTemplate. ModelBase
    /// supplies OnPropertyChanged, which every bound setter below raises with the property name as
    /// a literal string, so renaming a property means changing that string too.
    /// </summary>
    public class ProductDetailViewModel : ModelBase, IViewModel
    {
        private RevitEventsController _revitEventsController;
        private IEventAggregator _eventAggregator;
        private IActivationViewModel _activationViewModel;
        /// <summary>
        /// Read directly by ChangeLicenseNameForThirdPartyActivationTools. Other code goes through
        /// CurrentProduct so that the setter's refresh of the install flag and the license key
        /// runs.
        /// </summary>
        private ProductModel _currentProduct;
        /// <summary>
        /// Starts true, so the bound browser area is visible until something assigns
        /// WebBrowserVisible.
        /// </summary>
        private bool _webBrowserVisible = true;
        private IViewModel _currentTemplate;
        private RecentProductsViewModel _recentProductsViewModel;
        private Valdanix.DrareVan.UI.ViewModels.Notification.INotificationViewModel _notificationWindow;
        private RevitToolbarController _revitToolbarController;
        private bool _productInfoVisible;
        /// <summary>
        /// When true, closing the info panel returns to the activation view instead of the apps
        /// view.
        /// </summary>
        private bool _openedFromLicenseList;
        /// <summary>
        /// Holds the pack whose sub-product is being shown by DisplayExpandedProductInfo; null
        /// means the top-level product is shown. It is also handed to the help view model.
        /// </summary>
        private ProductModel _parentProduct;
        /// <summary>
        /// Group supplied by the caller; it is read only when a product that is not a pack group is
        /// installed, as the event's ProductGroup.
        /// </summary>
        private ProductModel _productGroup;
        private bool _updateAvailableVisible;
        private bool _isLicenseBorrowingMode;
        private bool _isBorrowed;
        private string _borrowedUntil;
        /// <summary>
        /// Optional. When null, the free-tool first-open checks in the constructor and in
        /// CheckIfFreeTool are skipped entirely.
        /// </summary>
        private IRepository<DockLoadingSettings> _dockLoadingSettingsProvider;
        private IInstalledAppRepository _installedAppRepo;
        private string _productDisplayName;
        private bool _isProductInstalled;

        public Dispatcher ParentDispatcher { get; set; }



        public ICommand OpenPackInfoCommand { get; private set; }
        public ICommand MenuItemSelectedCommand { get; private set; }
        public ICommand OpenSmartBrowserFreeCommand { get; private set; }
        public ICommand OpenAppCommand { get; private set; }
        public ICommand ToggleRevitRibbonCommand { get; private set; }
        public ICommand BackToAllAppsCommand { get; private set; }
        public ICommand ReadDocumentationCommand { get; private set; }
        public ICommand WatchTutorialsCommand { get; private set; }
        public ICommand ManageAllLicensesCommand { get; private set; }
        public ICommand CloseProductInfoCommand { get; private set; }
        /// <summary>
        /// These four commands are typed as RelayCommandWithRS rather than ICommand. Install and
        /// Uninstall carry the CanInstall and CanUninstall predicates; the single-install variant
        /// has none.
        /// </summary>
        public RelayCommandWithRS InstallProductCommand { get; private set; }
        public RelayCommandWithRS InstallSingleProductCommand { get; private set; }
        public RelayCommandWithRS UninstallProductCommand { get; private set; }
        public RelayCommandWithRS OpenUrlCommand { get; private set; }
        public ICommand DisplayExpandedProductInfoCommand { get; private set; }
        public ICommand BorrowLicenseCommand { get; private set; }
        public ICommand ReleaseLicenseCommand { get; private set; }
        public ICommand CloseUpdateAvailableNotificationCommand { get; private set; }
        public ICommand OpenFeatureInfoCommand { get; private set; }
        public ICommand CheckIfFreeToolCommand { get; private set; }
        public ICommand OpenUpdatesViewCommand { get; private set; }
        public ObservableCollection<ProductModel> RecentlyUsedProducts { get; set; }

        /// <summary>
        /// License row the view was opened for; it may be null. OpenProductInfo replaces a null
        /// value with an empty LicenseListItemModel so that bindings have an object to read.
        /// </summary>
        public LicenseListItemModel Lic { get; set; }

        public ProductModel CurrentProduct
        {
            get => _currentProduct;
            // Besides notifying, each assignment recomputes IsProductInstalled and the third-party
            // license translation key. Swapping products in DisplayExpandedProductInfo or
            // CloseProductInfo therefore refreshes both.
            set
            {
                _currentProduct = value;
                OnPropertyChanged("CurrentProduct");

                IsProductInstalled = CurrentProduct.IsInstalled();

                ChangeLicenseNameForThirdPartyActivationTools();
            }
        }
        public ProductModel ParentProduct
        {
            get => _parentProduct;
            set
            {
                _parentProduct = value;
                OnPropertyChanged("ParentProduct");
            }
        }
        public bool ProductInfoVisible
        {
            get { return _productInfoVisible; }
            set
            {
                _productInfoVisible = value;
                OnPropertyChanged("ProductInfoVisible");
            }
        }
        public bool UpdateAvailableVisible
        {
            get { return _updateAvailableVisible; }
            set
            {
                _updateAvailableVisible = value;
                OnPropertyChanged("UpdateAvailableVisible");
            }
        }

        public bool WebBrowserVisible
        {
            get { return _webBrowserVisible; }
            set
            {
                _webBrowserVisible = value;
                OnPropertyChanged("WebBrowserVisible");
            }
        }

        public IActivationViewModel ActivationModel => _activationViewModel;

        /// <summary>
        /// Decides which view model the screen renders: this instance for the normal detail view,
        /// the activation view model for a free tool's first-open activation, or a
        /// HelpAndSupportViewModel.
        /// </summary>
        public IViewModel CurrentTemplate
        {
            get => _currentTemplate;
            set
            {
                _currentTemplate = value;
                OnPropertyChanged("CurrentTemplate");
            }
        }

        public INotificationViewModel NotificationWindow
        {
            get => _notificationWindow;
            set
            {
                _notificationWindow = value;
                OnPropertyChanged("NotificationWindow");
            }
        }

        public bool OpenedFromLicenseList
        {
            get => _openedFromLicenseList;
            set
            {
                _openedFromLicenseList = value;
                OnPropertyChanged("OpenedFromLicenseList");
            }
        }

        public bool IsLicenseBorrowingMode
        {
            get => _isLicenseBorrowingMode;
            set
            {
                _isLicenseBorrowingMode = value;
                OnPropertyChanged("IsLicenseBorrowingMode");
            }
        }

        public bool IsBorrowed
        {
            get { return _isBorrowed; }
            set
            {
                _isBorrowed = value;
                OnPropertyChanged("IsBorrowed");
            }
        }

        public string BorrowedUntil
        {
            get { return _borrowedUntil; }
            set
            {
                _borrowedUntil = value;
                OnPropertyChanged("BorrowedUntil");
            }
        }

        public string ProductDisplayName
        {
            get { return _productDisplayName; }
            set
            {
                _productDisplayName = value;
                OnPropertyChanged("ProductDisplayName");
            }
        }

        public bool IsProductInstalled
        {
            get => _isProductInstalled;
            set
            {
                _isProductInstalled = value;
                OnPropertyChanged("IsProductInstalled");
            }
        }


        /// <summary>
        /// Order matters here. Commands are created first, and CurrentProduct must be assigned
        /// before installed-app syncing, the license date, borrow status, the pack merge and
        /// SetNotificationViewModel, all of which read it. Omitting dockLoadingSettingsProvider
        /// skips the free-tool first-run handling.
        /// </summary>
        public ProductDetailViewModel(LicenseListItemModel lic, ProductModel currentProduct, ProductModel productGroup, IInstalledAppRepository installedAppRepo, IEventAggregator eventAggregator, RevitEventsController controller, IActivationViewModel activationViewModel, RevitToolbarController revitToolbarController, RecentProductsViewModel recentProducts, IRepository<DockLoadingSettings> dockLoadingSettingsProvider = null)
        {
            Lic = lic;
            _revitEventsController = controller;
            _revitToolbarController = revitToolbarController;
            _eventAggregator = eventAggregator;
            _activationViewModel = activationViewModel;
            _dockLoadingSettingsProvider = dockLoadingSettingsProvider;
            _installedAppRepo = installedAppRepo;

            LoadCommands();
            _productGroup = productGroup;
            CurrentProduct = currentProduct;
            // Sorting is best effort: an exception from the sort is swallowed, and the existing
            // list stays in place because the assignment never happens.
            try
            {
                // Sorts only when there are two or more features. A null product or a null feature
                // list skips the sort through the null-conditional chain.
                if (CurrentProduct?.Features?.Count > 1)
                {
                    CurrentProduct.Features = CurrentProduct.Features.OrderBy(x => x.Name).ToList();
                }
            }
            catch
            {
            }

            // Copies per-user toolbar settings from the installed apps onto the catalog features
            // before anything below reads them.
            this.UpdateInstalledApps();

            UpdateProductValidDateByLicense();

            IsProductInstalled = CurrentProduct.IsInstalled();

            // Called once with null event args to seed IsBorrowed and BorrowedUntil. After that it
            // reruns on every property change of the product, whichever property changed.
            SetBorrowedStatus(this, null);
            CurrentProduct.PropertyChanged += SetBorrowedStatus;

            _activationViewModel.SetAppActivationStatus(CurrentProduct);

            // Builds a pack group's own feature list by merging the features of sub-products that
            // are installed and either activated or borrowed. A feature shared by several packs
            // appears only once, keyed by Guid.
            if (CurrentProduct.Type == ProductType.PackGroup)
            {
                List<ProductModel> installedPackGroup = CurrentProduct.Products.Where(p => (p.IsInstalled() && (p.IsAnyActivated() || p.ActivationStatus == AppActivationStatus.Borrowed))).ToList();
                // Collects the merged features, one per Guid; the list replaces
                // CurrentProduct.Features after the loop.
                List<AppModel> tmpPackGroupAppsToRemove = new List<AppModel>();
                foreach (var installedPack in installedPackGroup)
                {
                    foreach (var feature in installedPack.Features)
                    {
                        // The first time a Guid is seen, the feature takes the pack's status and
                        // license type unless it is already Expired. The same AppModel object is
                        // stored, so the change also shows in that sub-product's own feature list.
                        if (!tmpPackGroupAppsToRemove.Any(a => a.Guid == feature.Guid))
                        {
                            if (feature.ActivationStatus != AppActivationStatus.Expired)
                            {
                                feature.ActivationStatus = installedPack.ActivationStatus;
                                feature.LicenseType = installedPack.LicenseType;
                            }

                            tmpPackGroupAppsToRemove.Add(feature);
                        }
                        else
                        {
                            // For a duplicate Guid, the stored feature is upgraded from Borrowed
                            // to any non-borrowed pack status, or from Trial to a pack that is
                            // ExpirationSoon, Maintenance or a renewable subscription. A stored
                            // Expired feature stays Expired. Example: packs A (Trial) and B
                            // (Maintenance) share feature X; X first becomes Trial from A and then
                            // Maintenance from B.
                            AppModel tmpAppToModiffy = tmpPackGroupAppsToRemove.Find(f => f.Guid == feature.Guid);
                            if (tmpAppToModiffy.ActivationStatus == AppActivationStatus.Borrowed && installedPack.ActivationStatus != AppActivationStatus.Borrowed)
                            {
                                tmpAppToModiffy.ActivationStatus = installedPack.ActivationStatus;
                                tmpAppToModiffy.LicenseType = installedPack.LicenseType;
                            }
                            else if (tmpAppToModiffy.ActivationStatus == AppActivationStatus.Trial)
                            {
                                if (installedPack.ActivationStatus == AppActivationStatus.ExpirationSoon ||
                                    installedPack.ActivationStatus == AppActivationStatus.Maintenance ||
                                    installedPack.LicenseType == LicenseType.RenewableSubscription)
                                {
                                    tmpAppToModiffy.ActivationStatus = installedPack.ActivationStatus;
                                    tmpAppToModiffy.LicenseType = installedPack.LicenseType;
                                }
                            }
                        }
                    }
                }
                // Replaces the pack's feature list with the merged one. GoBackToAllApps, and
                // CloseProductInfo for an uninstalled pack, clear it again when leaving.
                CurrentProduct.Features = tmpPackGroupAppsToRemove;



                // Fills in display data for each sub-product. A Size of zero becomes the sum of
                // its feature sizes; for example, features of 10 and 15 give 25. A single-feature
                // product without a version takes that feature's version.
                foreach (var product in CurrentProduct.Products)
                {
                    if (product.Size == 0)
                    {
                        product.Features.ForEach(f =>
                        {
                            product.Size += f.Size;
                        });
                    }

                    if (product.Features.Count == 1 && string.IsNullOrEmpty(product.Version))
                    {
                        product.Version = product.Features[0].Version;
                    }
                }
            }



            // Mirrors the shared recent-products collection. The handler reassigns the property
            // whenever that collection changes.
            _recentProductsViewModel = recentProducts;
            RecentlyUsedProducts = _recentProductsViewModel.RecentlyUsedPacks;
            _recentProductsViewModel.RecentlyUsedPacks.CollectionChanged += (a, e) =>
            {
                RecentlyUsedProducts = _recentProductsViewModel.RecentlyUsedPacks;
            };

            // Chooses the expiry or trial banner from the statuses prepared above, including the
            // sub-products of a pack group.
            SetNotificationViewModel();

            // Help requests and the end of license borrowing arrive as events from other views
            // rather than through commands on this view model.
            _eventAggregator.GetEvent<ShowHelpForProductEvent>().Subscribe(ShowHelpAndSupportForProduct);
            _eventAggregator.GetEvent<CloseLicenseBorrowingEvent>().Subscribe(CloseLicenseBorrowing);

            

            ProductInfoVisible = false;
            // The update banner starts visible only when the product reports that it needs an
            // update; CloseUpdateAvailableNotification hides it.
            UpdateAvailableVisible = CurrentProduct.NeedsUpdate();

            // For a free product opened for the first time according to the stored loading
            // settings, this publishes an activation event for its first feature and shows the
            // activation view instead of the detail view. That path needs at least one feature,
            // because it reads Features[0].
            if (_dockLoadingSettingsProvider != null && CurrentProduct.IsFree())
            {
                DockLoadingSettings dockLoadingSettings = _dockLoadingSettingsProvider.Load();
                // Each of the three tools matches either by name or by lower-cased Guid, so the
                // AppGuid constants only match when they are written in lower case.
                if (((CurrentProduct.Name == AppName.SmartBrowserFree || CurrentProduct.Guid.ToLower() == AppGuid.SmartBrowserFree) && dockLoadingSettings.SmartBrowserFreeOpenFirstTime) ||
                ((CurrentProduct.Name == AppName.SmartSelect || CurrentProduct.Guid.ToLower() == AppGuid.SmartSelect) && dockLoadingSettings.SmartSelectFreeOpenFirstTime) ||
                ((CurrentProduct.Name == AppName.CutOpeningFree || CurrentProduct.Guid.ToLower() == AppGuid.CutOpeningFree) && dockLoadingSettings.CutOpeningFreeOpenFirstTime))
                {
                    _eventAggregator.GetEvent<StartFreeToolActivationEvent>().Publish(new StartFreeToolActivationEventArgs() { PackName = CurrentProduct.Features[0].Name, PackGuid = CurrentProduct.Guid, PackShortName = CurrentProduct.Features[0].AppShortName });
                    CurrentTemplate = _activationViewModel;
                }
                else
                {
                    CurrentTemplate = this;
                }
            }
            else
            {
                CurrentTemplate = this;
            }
        }

        /// <summary>
        /// Overrides ValidUntil only when a license row was given; otherwise the product keeps the
        /// date it already had.
        /// </summary>
        private void UpdateProductValidDateByLicense()
        {
            if (Lic != null)
            {
                CurrentProduct.ValidUntil = Lic.LicExpirationDate;
            }
        }

        /// <summary>
        /// Copies the toolbar flag and the tab and panel names, matched by Guid, from installed
        /// apps onto the features of an AppWPFK product or onto the features of every sub-product
        /// of a pack group. Other product types, and features with no installed match, are left
        /// untouched, although the repository is read in every case.
        /// </summary>
        private void UpdateInstalledApps()
        {
            List<AppModel> installedApps = _installedAppRepo.GetInstalledApps();
            if (CurrentProduct.Type == ProductType.AppWPFK)
            {
                foreach (AppModel feature in CurrentProduct.Features)
                {
                    AppModel installedApp = installedApps.Find(f => f.Guid == feature.Guid);
                    if (installedApp != null)
                    {
                        feature.CreateRevitToolbar = installedApp.CreateRevitToolbar;
                        feature.RevitToolbarPanelName = installedApp.RevitToolbarPanelName;
                        feature.RevitToolbarTabName = installedApp.RevitToolbarTabName;
                    }
                }
            }
            else if (CurrentProduct.Type == ProductType.PackGroup)
            {
                foreach (ProductModel product in CurrentProduct.Products)
                {
                    foreach (AppModel feature in product.Features)
                    {
                        AppModel installedApp = installedApps.Find(f => f.Guid == feature.Guid);
                        if (installedApp != null)
                        {
                            feature.CreateRevitToolbar = installedApp.CreateRevitToolbar;
                            feature.RevitToolbarPanelName = installedApp.RevitToolbarPanelName;
                            feature.RevitToolbarTabName = installedApp.RevitToolbarTabName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The signature matches PropertyChangedEventHandler so the method can be hooked to
        /// CurrentProduct.PropertyChanged; sender and e are ignored. A network license matches by
        /// product name or by its full product's Guid, and the first match is used. With no match,
        /// IsBorrowed and BorrowedUntil keep their previous values.
        /// </summary>
        private void SetBorrowedStatus(object sender, PropertyChangedEventArgs e)
        {
            List<LicenseListItemModel> networkLicenses = this._activationViewModel.GetNetworkLicenses();
            if (networkLicenses.Any(p => p.ProductName == CurrentProduct.Name || p.ProductFull?.Guid == CurrentProduct.Guid))
            {
                LicenseListItemModel license = networkLicenses.Where(p => p.ProductName == CurrentProduct.Name || p.ProductFull?.Guid == CurrentProduct.Guid).FirstOrDefault();
                IsBorrowed = license.IsBorrowed;
                BorrowedUntil = license.BorrowedUntil;
            }
        }

        /// <summary>
        /// Runs on CloseLicenseBorrowingEvent: it leaves borrowing mode, asks the activation view
        /// model to manage licenses, then re-reads the borrow status so the view shows the outcome.
        /// </summary>
        private void CloseLicenseBorrowing()
        {
            IsLicenseBorrowingMode = false;
            _activationViewModel.ManageLicenses();
            SetBorrowedStatus(this, null);
        }

        /// <summary>
        /// Builds an instance whose only template is help and support. It sets no CurrentProduct,
        /// Lic, activation view model or controllers; only the template, the recent-products mirror
        /// and the commands are set up.
        /// </summary>
        public ProductDetailViewModel(IEventAggregator eventAggregator, List<string> productNameList,
                                                                List<ILicenseItem> activeLicenses,
                                                                RecentProductsViewModel recentProducts)
        {
            _eventAggregator = eventAggregator;
            CurrentTemplate = new HelpAndSupportViewModel(_eventAggregator, productNameList, activeLicenses, new EmailService()); ;
            _recentProductsViewModel = recentProducts;
            RecentlyUsedProducts = _recentProductsViewModel.RecentlyUsedPacks;
            _recentProductsViewModel.RecentlyUsedPacks.CollectionChanged += (a, e) =>
            {
                RecentlyUsedProducts = _recentProductsViewModel.RecentlyUsedPacks;
            };

            LoadCommands();
        }

        /// <summary>
        /// Shows the product info panel titled with the product name. For each sub-product that is
        /// itself a generic third-party tool, the tool's license translation key is copied onto
        /// that sub-product. Products must be non-null here, and Lic is guaranteed non-null
        /// afterwards.
        /// </summary>
        public void OpenProductInfo(object obj)
        {
            ProductDisplayName = CurrentProduct.Name;

            ProductInfoVisible = true;
            // The check over all sub-product features skips the per-product loop only when no
            // third-party feature exists anywhere in the pack.
            if (CurrentProduct.Products.SelectMany(x => x.Features).Any(a => a.AppCommerceType == AppCommercialType.ThirdParty))
            {
                foreach (ProductModel product in CurrentProduct.Products)
                {
                    // Only a third-party feature whose Guid equals its sub-product's Guid counts,
                    // meaning the sub-product and the tool are the same item.
                    AppModel currentApp = product.Features.FirstOrDefault(x => x.AppCommerceType == AppCommercialType.ThirdParty && x.Guid == product.Guid);
                    if (currentApp != null)
                    {
                        GenericToolsProvider genericToolsProvider = new GenericToolsProvider(currentApp);
                        if (genericToolsProvider.IsToolGeneric())
                        {
                            product.ThirdPartyCustomLicenseTranslationKey = genericToolsProvider.LicenseNameTranslationKey;
                        }
                    }
                }
            }
            if (Lic is null)
            {
                Lic = new LicenseListItemModel();
            }
        }

        /// <summary>
        /// Called by both constructors. Each command captures a method of this instance and reads
        /// CurrentProduct when it runs, not when it is created.
        /// </summary>
        private void LoadCommands()
        {
            OpenPackInfoCommand = new RelayCommand(OpenProductInfo);
            MenuItemSelectedCommand = new RelayCommand<AppApi.Models.Menu.DockableMenuItem>(OpenAppFeature);
            OpenSmartBrowserFreeCommand = new RelayCommand(OpenSmartBrowserFree);
            OpenAppCommand = new RelayCommand<ProductModel>(OpenAppPack);
            ToggleRevitRibbonCommand = new RelayCommand<AppModel>(ToggleVisibilityInRevitRibbon);
            OpenFeatureInfoCommand = new RelayCommand<AppModel>(OpenFeatureInfo);
            BackToAllAppsCommand = new RelayCommand(GoBackToAllApps);
            ReadDocumentationCommand = new RelayCommand(OpenDocumentationLink);
            WatchTutorialsCommand = new RelayCommand(OpenTutorialsLink);
            ManageAllLicensesCommand = new RelayCommand(GoToLicenseManagementWindow);
            CloseProductInfoCommand = new RelayCommand(CloseProductInfo);
            InstallProductCommand = new RelayCommandWithRS(InstallProduct, CanInstall);
            InstallSingleProductCommand = new RelayCommandWithRS(InstallProduct);
            UninstallProductCommand = new RelayCommandWithRS(UninstallProduct, CanUninstall);
            OpenUrlCommand = new RelayCommandWithRS(OpenUrlExecute);
            DisplayExpandedProductInfoCommand = new RelayCommand<ProductModel>(DisplayExpandedProductInfo);
            BorrowLicenseCommand = new RelayCommandWithRS(BorrowLicense, CanBorrowLicense);
            CloseUpdateAvailableNotificationCommand = new RelayCommand(CloseUpdateAvailableNotification);
            OpenUpdatesViewCommand = new RelayCommand(OpenUpdatesView);
            ReleaseLicenseCommand = new RelayCommand(ReleaseLicense);
            CheckIfFreeToolCommand = new RelayCommand<AppModel>(CheckIfFreeTool);
        }

        /// <summary>
        /// Requests the updates view by publishing its view model type through OpenViewEvent.
        /// </summary>
        private void OpenUpdatesView(object obj)
        {
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs() { ViewModelType = typeof(UpdatesViewModel) });
        }

        /// <summary>
        /// Per-feature version of the constructor's first-open check, using the app's own name,
        /// Guid and short name. It does nothing when no settings provider was given or the app is
        /// not free.
        /// </summary>
        private void CheckIfFreeTool(AppModel app)
        {
            if (_dockLoadingSettingsProvider != null)
            {
                DockLoadingSettings dockLoadingSettings = _dockLoadingSettingsProvider.Load();
                if (app.IsFree())
                {
                    if (((app.Name == AppName.SmartBrowserFree || app.Guid.ToLower() == AppGuid.SmartBrowserFree) && dockLoadingSettings.SmartBrowserFreeOpenFirstTime) ||
                    ((app.Name == AppName.SmartSelect || app.Guid.ToLower() == AppGuid.SmartSelect) && dockLoadingSettings.SmartSelectFreeOpenFirstTime) ||
                    ((app.Name == AppName.CutOpeningFree || app.Guid.ToLower() == AppGuid.CutOpeningFree) && dockLoadingSettings.CutOpeningFreeOpenFirstTime))
                    {
                        _eventAggregator.GetEvent<StartFreeToolActivationEvent>().Publish(new StartFreeToolActivationEventArgs() { PackName = app.Name, PackGuid = app.Guid, PackShortName = app.AppShortName });
                        CurrentTemplate = _activationViewModel;
                    }
                }
            }
        }

        /// <summary>
        /// Borrowing is enabled only while the server is reachable; the check runs each time the
        /// command's can-execute state is queried.
        /// </summary>
        private bool CanBorrowLicense(object obj)
        {
            return InternetConnectionService.ServerConnectionAvailable();
        }

        private void OpenFeatureInfo(AppModel app)
        {
            HttpLinkLauncher.OpenLink(app.HelpUrl);
        }

        private bool CanUninstall(object obj)
        {
            return CurrentProduct.IsInstalled();
        }

        /// <summary>
        /// Returns true while something is left to install: any sub-product of a pack group, any
        /// feature of an AppWPFK product that has a feature list, and otherwise the product itself.
        /// Any exception is logged and disables installing.
        /// </summary>
        private bool CanInstall(object obj)
        {
            try
            {
                if (CurrentProduct.Type == ProductType.PackGroup)
                {
                    return CurrentProduct.Products.Any(a => !a.IsInstalled());
                }
                else if (CurrentProduct.Type == ProductType.AppWPFK && (CurrentProduct.Features != null))
                {
                    return CurrentProduct.Features.Any(x => !x.IsInstalled());
                }
                else
                {
                    return !CurrentProduct.IsInstalled();
                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:f89beab9ad4f44a39adc9e093aa8b1be\nUnexpected error occurred", e, 1);
                return false;
            }
        }

        /// <summary>
        /// Evaluated anew on each read by calling CanInstall with no argument.
        /// </summary>
        public bool IsInstallButtonVisible => CanInstall(null);

        private void CloseUpdateAvailableNotification(object obj)
        {
            UpdateAvailableVisible = false;
        }

        /// <summary>
        /// Enters borrowing mode and hands the product to the handlers of BorrowLicenseEvent.
        /// CloseLicenseBorrowing, ReleaseLicense or CloseProductInfo leave the mode again.
        /// </summary>
        private void BorrowLicense(object obj)
        {
            IsLicenseBorrowingMode = true;
            _eventAggregator.GetEvent<BorrowLicenseEvent>().Publish(new BorrowLicenseEventArgs()
            {
                ProductToBorrow = CurrentProduct
            });
        }

        /// <summary>
        /// Leaves borrowing mode, publishes the release event and then the free-browser open event,
        /// and finally re-reads the borrow status.
        /// </summary>
        private void ReleaseLicense(object obj)
        {
            IsLicenseBorrowingMode = false;
            _eventAggregator.GetEvent<ReleaseLicenseEvent>().Publish();
            _eventAggregator.GetEvent<OpenSmartBrowserFreeEvent>().Publish();
            SetBorrowedStatus(this, null);
        }

        /// <summary>
        /// Drills into a sub-product: the current product becomes ParentProduct and the title joins
        /// both names, so pack "P" with sub-product "S" gives "P - S". Only one level is kept;
        /// calling it again while drilled in overwrites ParentProduct with the sub-product.
        /// </summary>
        private void DisplayExpandedProductInfo(ProductModel productToDisplay)
        {
            ParentProduct = CurrentProduct;
            CurrentProduct = productToDisplay;
            ProductInfoVisible = true;
            ProductDisplayName = ParentProduct.Name + " - " + CurrentProduct.Name;
        }

        /// <summary>
        /// Does nothing unless the product reports that it is installed. An AppWPFK product is sent
        /// whole, a pack group sends only its installed sub-products, and other product types
        /// publish nothing.
        /// </summary>
        private void UninstallProduct(object obj)
        {
            if (CurrentProduct.IsInstalled())
            {
                if (CurrentProduct.Type == ProductType.AppWPFK)
                {
                    _eventAggregator.GetEvent<UninstallProductEvent>().Publish(new UninstallProductEventArgs()
                    {
                        Product = CurrentProduct
                    });
                }
                else if (CurrentProduct.Type == ProductType.PackGroup)
                {
                    _eventAggregator.GetEvent<UninstallMultipleProductsEvent>().Publish(new UninstallMultipleProductsEventArgs()
                    {
                        ProductsToUninstall = CurrentProduct.Products.Where(p => p.IsInstalled()).ToList()
                    });
                }
            }
        }

        /// <summary>
        /// Opens the product's purchase URL; OpenUrlCommand has no can-execute predicate.
        /// </summary>
        private void OpenUrlExecute(object obj)
        {
            HttpLinkLauncher.OpenLink(CurrentProduct.BuyAppUrl);
        }

        /// <summary>
        /// Entry point for callers outside the view. It runs InstallProduct with no parameter, so
        /// the branch for a third-party AppModel parameter cannot apply.
        /// </summary>
        public void InstallProductExternaly()
        {
            InstallProduct(null);
        }

        /// <summary>
        /// Proceeds when the parameter is a third-party AppModel with no AppLocation, or when the
        /// product is activated but not installed, or when it holds a network or stand-alone
        /// license. Otherwise nothing is published.
        /// </summary>
        private void InstallProduct(object obj)
        {
            if ((obj is AppModel && (obj as AppModel).AppCommerceType == AppCommercialType.ThirdParty &&
                (obj as AppModel).AppLocation == null) ||
                ((!CurrentProduct.IsInstalled() && CurrentProduct.IsAnyActivated()) ||
                 CurrentProduct.IsNetworkLicense() ||
                 CurrentProduct.IsStandAloneLicense()))
            {
                // For a pack group, the targets are the sub-products with any activation. A single
                // target, or a specific feature passed as the parameter, goes through the
                // single-product event; zero or several targets go as a list through the
                // multiple-products event.
                if (CurrentProduct.Type == ProductType.PackGroup)
                {
                    List<ProductModel> subProductsToInstall = CurrentProduct.Products.Where(p => p.IsAnyActivated()).ToList();
                    if (subProductsToInstall.Count == 1 || obj is AppModel)
                    {
                        string name = string.Empty;
                        string guid = string.Empty;
                        AppModel feature = obj as AppModel;
                        // When the pack is already installed, the passed feature's name and Guid
                        // are used, falling back to the first target. Index 0 is reachable here
                        // without a feature only when there is exactly one target. When the pack
                        // is not installed, the first target is used, and name and Guid become
                        // null if there is none.
                        if (CurrentProduct.IsInstalled())
                        {
                            if (feature != null)
                            {
                                name = feature.Name;
                                guid = feature.Guid;
                            }
                            else
                            {
                                name = subProductsToInstall[0].Name;
                                guid = subProductsToInstall[0].Guid;
                            }
                        }
                        else
                        {
                            name = subProductsToInstall.FirstOrDefault()?.Name;
                            guid = subProductsToInstall.FirstOrDefault()?.Guid;
                        }

                        _eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(new DownloadAndInstallSingleProductEventArgs()
                        {
                            ProductName = name,
                            ProductGuid = guid,
                            ProductFeature = feature,
                            ProductGroup = this.CurrentProduct
                        });
                    }
                    else
                    {
                        _eventAggregator.GetEvent<DownloadAndInstallMultipleProductsEvent>().Publish(new DownloadAndInstallMultipleProductsEventArgs()
                        {
                            ProductsToInstall = subProductsToInstall
                        });
                    }
                }
                else
                {
                        // A product that is not a pack group installs as itself, with the group
                        // given to the constructor attached.
                        _eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(new DownloadAndInstallSingleProductEventArgs()
                        {
                            ProductGroup = _productGroup,
                                                            ProductName = CurrentProduct.Name,
                                                            ProductGuid = CurrentProduct.Guid
                        });
                }
            }
        }

        /// <summary>
        /// Hides the panel, and when opened from a license list it reopens the activation view. If
        /// a sub-product is being shown, it returns to the parent and keeps the panel visible.
        /// Otherwise, for a product that is not installed, a pack group's merged features are
        /// cleared and, unless opened from the license list, the apps view is requested. Borrowing
        /// mode always ends.
        /// </summary>
        private void CloseProductInfo(object obj)
        {
            ProductInfoVisible = false;
            if (OpenedFromLicenseList)
            {
                _activationViewModel.ManageLicenses();
                _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs() { ViewModelType = typeof(ActivationViewModel) });
            }

            if (ParentProduct != null)
            {
                CurrentProduct = ParentProduct;
                ProductInfoVisible = true;
                ParentProduct = null;
                ProductDisplayName = CurrentProduct.Name;
            }
            else
            {
                if (!CurrentProduct.IsInstalled())
                {
                    if (CurrentProduct.Type == ProductType.PackGroup)
                    {
                        CurrentProduct.Features.Clear();
                    }
                    if (!OpenedFromLicenseList)
                    {
                        _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs() { ViewModelType = typeof(AppsViewModel) });
                    }
                }
            }
            IsLicenseBorrowingMode = false;
        }

        /// <summary>
        /// Performs the same two steps CloseProductInfo uses for license-list views: prepare
        /// license management, then request the activation view.
        /// </summary>
        private void GoToLicenseManagementWindow(object obj)
        {
            _activationViewModel.ManageLicenses();
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs() { ViewModelType = typeof(ActivationViewModel) });
        }

        private void OpenTutorialsLink(object obj)
        {
            HttpLinkLauncher.OpenLink(CurrentProduct.VideoUrl);
        }

        private void OpenDocumentationLink(object obj)
        {
            HttpLinkLauncher.OpenLink(CurrentProduct.HelpUrl);
        }

        /// <summary>
        /// Clears a pack group's merged feature list before publishing GoBackToAllAppsEvent; a null
        /// product skips the clearing.
        /// </summary>
        private void GoBackToAllApps(object obj)
        {
            if (CurrentProduct != null && CurrentProduct.Type == ProductType.PackGroup)
            {
                CurrentProduct.Features.Clear();
            }
            _eventAggregator.GetEvent<GoBackToAllAppsEvent>().Publish();
        }

        /// <summary>
        /// The free browser tool, matched by short name or lower-cased Guid, never has its toolbar
        /// toggled from here; every other app goes to the toolbar controller.
        /// </summary>
        private void ToggleVisibilityInRevitRibbon(Valdanix.DrareVan.Models.AppModel app)
        {
            if (app.AppShortName != Valdanix.DrareVan.Models.Constants.AppShortName.SmartBrowserFree 
                && app.Guid.ToLower() != Valdanix.DrareVan.Models.Constants.AppGuid.SmartBrowserFree)
            {
                _revitToolbarController.CreateOrHideToolbar(app);
            }
        }

        /// <summary>
        /// For AppWPFK, ExpirationSoon or Maintenance shows a subscription-ending banner, Trial
        /// shows a trial banner, and other statuses set none. A pack group always gets a group
        /// expiration banner built from its sub-products. Other product types set no banner.
        /// </summary>
        private void SetNotificationViewModel()
        {
            if (CurrentProduct.Type == ProductType.AppWPFK)
            {
                // The date starts as ValidUntil and switches to MaintenanceValidUntil only for
                // Maintenance status; the subscription banner receives this date.
                DateTime validUntil = CurrentProduct.ValidUntil;
                if (CurrentProduct.ActivationStatus == AppActivationStatus.ExpirationSoon || CurrentProduct.LicenseType == LicenseType.RenewableSubscription || CurrentProduct.ActivationStatus == AppActivationStatus.Trial)
                {
                    validUntil = CurrentProduct.ValidUntil;
                }
                else if (CurrentProduct.ActivationStatus == AppActivationStatus.Maintenance)
                {
                    validUntil = CurrentProduct.MaintenanceValidUntil;
                }

                if (CurrentProduct.ActivationStatus == AppActivationStatus.ExpirationSoon ||
                    CurrentProduct.ActivationStatus == AppActivationStatus.Maintenance)
                {
                    NotificationWindow = new SubscriptionEndingNotificationViewModel(_eventAggregator,
                        validUntil, CurrentProduct.ActivationStatus, CurrentProduct.LicenseType, CurrentProduct.Name);
                }
                else if (CurrentProduct.ActivationStatus == AppActivationStatus.Trial)
                {
                    NotificationWindow = new TrialNotificationViewModel(_eventAggregator,
                        CurrentProduct.ValidUntil, CurrentProduct.Name);
                }
            }
            else if (CurrentProduct.Type == ProductType.PackGroup)
            {
                NotificationWindow = new ProductGroupExpirationNotificationViewModel(_eventAggregator, CurrentProduct.Name, CurrentProduct.Products);
            }
        }

        /// <summary>
        /// Collects ValidUntil from each feature whose status equals the product's own status, in
        /// feature order. The list is empty when no feature matches.
        /// </summary>
        private List<DateTime> GetFeatureValidityDates(ProductModel product)
        {
            List<DateTime> featureValidityDates = new List<DateTime>();
            AppActivationStatus appActivationStatus = product.ActivationStatus;
            IEnumerable<AppModel> features = product.Features.Where(f => f.ActivationStatus == appActivationStatus);

            foreach (AppModel app in features)
            {
                featureValidityDates.Add(app.ValidUntil);
            }

            return featureValidityDates;
        }

        /// <summary>
        /// Public wrapper that lets other code open a menu item through the same path as
        /// MenuItemSelectedCommand.
        /// </summary>
        public void OpenFreeSb(DockableMenuItem menuItem)
        {
            this.OpenAppFeature(menuItem);
        }

        /// <summary>
        /// Loads the assembly at the item's path, creates its class through a parameterless
        /// constructor, and runs the result as either an ISmartRevitAppWithResult or a Revit
        /// IExternalCommand. Load or creation failures are logged and end the call. An object of
        /// neither kind is created but not run, and a null menu item does nothing.
        /// </summary>
        private void OpenAppFeature(AppApi.Models.Menu.DockableMenuItem menuItem)
        {
            if (menuItem != null)
            {
                object instanceObject;
                try
                {
                    var currentAssembly = Assembly.LoadFrom(menuItem.AssemblyPath);
                    // GetType returns null for an unknown class name; Activator.CreateInstance
                    // then throws, and the catch below logs the failure.
                    Type type = currentAssembly.GetType(menuItem.ClassName);
                    instanceObject = Activator.CreateInstance(type);
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine("ErrId:5e0b7c3a9d414f6ea2b87c1d3e9f0a64\nUnexpected error occurred", ex, 1);
                    return;
                }
                ISmartRevitAppWithResult startInstanceDockApi = null;
                IExternalCommand startInstanceRevitAPI = null;
                if (instanceObject is ISmartRevitAppWithResult)
                {
                    startInstanceDockApi = (ISmartRevitAppWithResult)instanceObject;
                }
                else if (instanceObject is IExternalCommand)
                {
                    startInstanceRevitAPI = (IExternalCommand)instanceObject;
                }

                // Moves focus to the Revit ribbon and main window before running the tool.
                // Failures here are ignored so that the tool still starts.
                try
                {
                    ComponentManager.Ribbon.Focus();
                    _revitEventsController.GiveFocusToRevitWindow();
                }
                catch
                {
                }

                try
                {
                    if (startInstanceDockApi != null)
                    {
                        try
                        {
                            // Runs inside the controller's external event, because Revit API calls
                            // made from a modeless window must happen in a valid API context.
                            _revitEventsController.ExecuteWithExternalEvent(() =>
                            {
                                startInstanceDockApi.Start(_revitEventsController.UiApp);
                            });
                        }
                        catch (Exception e)
                        {
                            LoggerInternal.WriteLine("ErrId:ce3022c0c79b449c96645013acb3a9cd\nUnexpected error occurred", e, 1);
                        }
                    }
                    else if (startInstanceRevitAPI != null)
                    {
                        try
                        {
                            // IExternalCommand needs an ExternalCommandData, which has no public
                            // constructor. Its non-public parameterless constructor is found by
                            // reflection, and Application is set to the controller's
                            // UIApplication. The message and the empty ElementSet are passed in,
                            // but nothing reads them afterwards.
                            string message = "";
                            var constructor = typeof(ExternalCommandData).GetConstructor(
                                BindingFlags.NonPublic | BindingFlags.Instance,
                                null, new Type[0], null);
                            ExternalCommandData commandData = (ExternalCommandData)constructor.Invoke(null);
                            commandData.Application = _revitEventsController.UiApp;
                            _revitEventsController.ExecuteWithExternalEvent(() =>
                            {
                                startInstanceRevitAPI.Execute(commandData, ref message, new ElementSet());
                            });
                        }
                        catch (TargetInvocationException tie)
                        {
                            LoggerInternal.WriteLine("ErrId:967944a2fa6f4ff18eeb7f2f6cd2b09b\nTargetInvocationException", tie, 1);
                        }
                        catch (Exception e)
                        {
                            LoggerInternal.WriteLine("ErrId:6cd0b4ade5b249d6ac9d3fd5ffb10243\nUnexpected error occurred\nUnexpected error occurred", e, 1);
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggerInternal.WriteLine("ErrId:91b2d91ef36344b2aadaf15597d86978\nUnexpected error occurred", e, 1);
                }
            }
        }

        /// <summary>
        /// Only an installed, activated root product opens. It is recorded in the recently used
        /// list, and a new detail view for it is requested through OpenViewEvent.
        /// </summary>
        private void OpenAppPack(ProductModel product)
        {
            if (product.IsRootProduct && product.IsInstalled() && product.IsAnyActivated())
            {
                SetCurrentProductIndex(product);
                _recentProductsViewModel.AddPackToRecentlyUsedPacks(product.Guid, product.Name, product.AppShortName);
                _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs()
                {
                    Pack = product,
                    ViewModelType = typeof(ProductDetailViewModel)
                });
            }
        }
        private void SetCurrentProductIndex(ProductModel pack)
        {
            RecentlyUsedProducts.IndexOf(pack);
        }

        /// <summary>
        /// Replaces the template with help and support for the current product. It passes the
        /// parent product when a sub-product is being shown, plus the active product names and
        /// licenses carried by the event.
        /// </summary>
        private void ShowHelpAndSupportForProduct(ShowHelpForProductEventArgs args)
        {
            this.ProductInfoVisible = false;
            List<string> activeProductsNames = args.ProductNameList;
            List<ILicenseItem> activeLicenses = args.ActiveLicenses;
            CurrentTemplate = new HelpAndSupportViewModel(this.CurrentProduct, activeProductsNames, _eventAggregator, activeLicenses, new EmailService(), _parentProduct);
        }

        /// <summary>
        /// For each generic third-party feature, the product's translation key is overwritten, so
        /// when there are several the last one wins. Features must be non-null, since the
        /// CurrentProduct setter calls this method on every assignment.
        /// </summary>
        private void ChangeLicenseNameForThirdPartyActivationTools()
        {
            foreach (AppModel app in _currentProduct.Features)
            {
                if (app.AppCommerceType == AppCommercialType.ThirdParty)
                {
                    GenericToolsProvider genericToolsProvider = new GenericToolsProvider(app);
                    if (genericToolsProvider.IsToolGeneric())
                    {
                        _currentProduct.ThirdPartyCustomLicenseTranslationKey = genericToolsProvider.LicenseNameTranslationKey;
                    }
                }
            }
        }

        /// <summary>
        /// Only publishes the event; opening the tool is left to the subscribers of
        /// OpenSmartBrowserFreeEvent.
        /// </summary>
        private void OpenSmartBrowserFree(object obj)
        {
            _eventAggregator.GetEvent<OpenSmartBrowserFreeEvent>().Publish();
        }
    }
}
