/*
 * Builds the product catalogue shown in the dock window and turns user clicks into Prism events
 * that other parts of the program handle. The constructor reads the dock loading settings, builds
 * the catalogue through LoadAllAppsView, wires the commands, picks at most one notification and
 * subscribes to the reload and recently-installed events. LoadAllAppsView reads every product from
 * the repository, loads dockable menus and toolbars for installed items, uses active licenses to
 * unhide root products, and exposes the result as ProductCollection. The All tools and My tools
 * commands only swap the filter on that view. SelectedProductGroup is state shared between clicks:
 * clicking a group in All tools stores it, and the next click on a member product opens or records
 * the group instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using Ac.Licensing.Models;
using Valdanix.AppApi;
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Themes;
using Valdanix.DrareVan.UI.Controllers;
using Valdanix.DrareVan.UI.ViewModels.Notification;

using Prism.Events;

using Constants = Valdanix.DrareVan.Models.Constants;

namespace Valdanix.DrareVan.UI.ViewModels
{
    /// <summary>
    /// View model for the main apps list; it does no installing or activating itself and only
    /// publishes events on the aggregator for those actions.
    /// </summary>
    public class AppsViewModel : ModelBase, IViewModel
    {
        /// <summary>
        /// Used both to publish requests from the commands and to receive the reload and
        /// recently-installed events subscribed in the constructor.
        /// </summary>
        private IEventAggregator _eventAggregator;
        private readonly IAllAppsRepository _allAppsRepo;
        private readonly RevitToolbarController _revitToolbarController;
        private readonly RevitEventsController _revitEventsController;
        private readonly IActivationViewModel _activationViewModel;
        private readonly DockUpdateController _dockUpdateController;
        private readonly IRepository<DockLoadingSettings> _dockLoadingSettingsProvider;
        /// <summary>
        /// True while the All tools tab is shown with no filter, false for My tools;
        /// DisplayProductDetails reads it to decide whether clicking a group opens it inline.
        /// </summary>
        private bool _allToolsVisible;
        /// <summary>
        /// Group picked in All tools, kept until a later detail click uses it; DisplayAllProducts,
        /// ShowMyProducts and the end of DisplayProductDetails reset it to null.
        /// </summary>
        private ProductModel _selectedProductGroup;
        /// <summary>
        /// Default WPF collection view over the visible product list; a new view replaces it on
        /// each LoadAllAppsView run, so any filter set on the old view is lost.
        /// </summary>
        private ICollectionView _productCollection;
        /// <summary>
        /// In this class it is only appended to, by UpdateRecentlyInstaledFeaturesList; its entries
        /// are applied to feature flags at the next LoadAllAppsView run.
        /// </summary>
        private List<ProductModel> _recentlyInstalledFeatures = new List<ProductModel>();

        /// <summary>
        /// Full repository snapshot, including hidden entries; ProductCollection shows only the
        /// filtered subset built from it.
        /// </summary>
        public List<ProductModel> AllProducts { get; private set; }
        public Dispatcher ParentDispatcher { get; set; }
        /// <summary>
        /// The setter raises a change notification so the bound list switches to the new view after
        /// a reload.
        /// </summary>
        public ICollectionView ProductCollection
        {
            get { return this._productCollection; }
            private set
            {
                this._productCollection = value;
                this.OnPropertyChanged("ProductCollection");
            }
        }
        /// <summary>
        /// The last assignment wins: LoadAllAppsView may set the no-internet notice, then the
        /// constructor may replace it with the update notice and then with the first-time notice.
        /// </summary>
        public Valdanix.DrareVan.UI.ViewModels.Notification.INotificationViewModel NotificationWindow { get; private set; }

        public bool AllToolsVisible
        {
            get => this._allToolsVisible;
            set
            {
                this._allToolsVisible = value;
                this.OnPropertyChanged("AllToolsVisible");
            }
        }

        /// <summary>
        /// Evaluated on each read, so it follows the current theme.
        /// </summary>
        public string VendorLogo => ThemeManager.GetVendorLogo();
        public ProductModel SelectedProductGroup
        {
            get
            {
                return this._selectedProductGroup;
            }
            set
            {
                this._selectedProductGroup = value;
                this.OnPropertyChanged("SelectedProductGroup");
            }
        }

        #region Commands

        public ICommand AllToolsCommand { get; private set; }
        public ICommand MyToolsCommand { get; private set; }
        public ICommand DisplayAppDetailsCommand { get; private set; }
        public ICommand InstallationCommand { get; private set; }
        public ICommand InstallCommand { get; private set; }
        public ICommand ReloadAllAppsCommand { get; private set; }
        public ICommand ShowWelcomeDataCommand { get; private set; }

        #endregion

        /// <summary>
        /// When skipUpdate is true, neither the update notice nor the first-time notice is shown;
        /// the no-internet notice from LoadAllAppsView still is.
        /// </summary>
        public AppsViewModel(
            IAllAppsRepository allAppsRepo,
            IEventAggregator eventAggregator,
            RevitEventsController revitEventsController,
            RevitToolbarController revitToolbarController,
            IActivationViewModel activationViewModel,
            DockUpdateController dockUpdateController,
            IRepository<DockLoadingSettings> dockLoadingSettingsProvider,
            bool skipUpdate = false
            )
        {
            this._eventAggregator = eventAggregator;
            this._allAppsRepo = allAppsRepo;
            this._revitToolbarController = revitToolbarController;
            this._revitEventsController = revitEventsController;
            this._activationViewModel = activationViewModel;
            this._dockUpdateController = dockUpdateController;
            this._dockLoadingSettingsProvider = dockLoadingSettingsProvider;
            // Loaded once here only to read the first-open flag further down.
            var dockLoadingSettings = dockLoadingSettingsProvider.Load();
            // Runs before the commands exist. Its catch block always leaves ProductCollection
            // non-null, so the DisplayAllProducts call at the end of the constructor can set
            // Filter.
            LoadAllAppsView();
            AllToolsCommand = new RelayCommand(DisplayAllProducts);
            MyToolsCommand = new RelayCommand(ShowMyProducts);
            DisplayAppDetailsCommand = new RelayCommand<ProductModel>(DisplayProductDetails);
            InstallationCommand = new RelayCommand<ProductModel>(InstallOrUninstallProduct);
            InstallCommand = new RelayCommand<ProductModel>(InstallProductCommand);
            ReloadAllAppsCommand = new RelayCommand(ReloadAll);
            ShowWelcomeDataCommand = new RelayCommand(ShowWelcomeData);

            this.AllToolsVisible = true;
            // An available dock update outranks the no-internet notice set during LoadAllAppsView.
            if (this._dockUpdateController.DockUpdateAvailable && !skipUpdate)
            {
                this.NotificationWindow = new UpdateNotificationViewModel(this._eventAggregator);
            }
            // The first-time notice appears only with the concrete ActivationViewModel and only
            // when network licensing is off or has no distributor URL. With any other
            // IActivationViewModel implementation, nothing is shown.
            if (dockLoadingSettings.DockOpenFirstTime && !skipUpdate)
            {
                if (this._activationViewModel is ActivationViewModel activatorModel)
                {
                    if (!activatorModel.Nlm.UseNetworkLicenses || string.IsNullOrEmpty(activatorModel.Nlm.DistributorUrl))
                    {
                        this.NotificationWindow = new GeneralNotificationViewModel(
                            this._eventAggregator, this._dockLoadingSettingsProvider);
                    }
                }
            }

            // A ReloadAllAppsEvent rebuilds the whole catalogue; the ReloadAll command publishes a
            // different event type, ReloadAllProductsEvent.
            _eventAggregator.GetEvent<Events.ReloadAllAppsEvent>().Subscribe(LoadAllAppsView);
            // The payload only updates the list; feature flags change at the next rebuild.
            _eventAggregator.GetEvent<RecentlyInstalledFeaturesEvent>().Subscribe(UpdateRecentlyInstaledFeaturesList);

            // Starts on the unfiltered All tools view with no group selected.
            DisplayAllProducts(null);
        }

        /// <summary>
        /// The command parameter is ignored; the event carries no payload.
        /// </summary>
        private void ShowWelcomeData(object obj)
        {
            this._eventAggregator.GetEvent<ShowWelcomeDataTestEvent>().Publish();
        }

        private void ReloadAll(object obj)
        {
            this._eventAggregator.GetEvent<Events.ReloadAllProductsEvent>().Publish();
        }

        /// <summary>
        /// Clearing Filter makes the view show every item again; the group selection and tab flag
        /// are reset along with it.
        /// </summary>
        public void DisplayAllProducts(object obj)
        {
            ProductCollection.Filter = null;
            SelectedProductGroup = null;
            AllToolsVisible = true;
        }

        /// <summary>
        /// Entries are appended without removing duplicates.
        /// </summary>
        public void UpdateRecentlyInstaledFeaturesList(RecentlyInstalledFeaturesPayload payload)
        {
            _recentlyInstalledFeatures.AddRange(payload.RecentlyInstalledFeatures);
        }

        /// <summary>
        /// Only clears the static store on RepositoryOptionProvider; it does not rebuild this view
        /// model's lists.
        /// </summary>
        public void ResetAppProductsList()
        {
            RepositoryOptionProvider.AppsStore = null;
        }

        /// <summary>
        /// Rebuilds the catalogue in order: menus, activation status and toolbars, then license
        /// guids, then hiding, an offline override, recent-install marks, the view and notices. Any
        /// exception here is logged and the current view is kept.
        /// </summary>
        public void LoadAllAppsView()
        {
            try
            {
                // ToList takes a snapshot, so later repository changes do not reach this list
                // until the next reload.
                this.AllProducts = this._allAppsRepo.GetAllProducts().ToList();

                // One line is added for each toolbar created, and the whole message is logged once
                // after the loop.
                string createToolbarLogMsg = "InfoId:e3f95aaa-6282-4aca-a739-f113350c669f\nCreate Toolbars Without Activating Tabs.\nCreating toolbar for:\n";

                foreach (var prod in this.AllProducts)
                {
                    // A plain product gets menus when installed and activation status always, but
                    // toolbars only when it is installed and at least one part is activated.
                    if (prod.Type == ProductType.Product)
                    {
                        if (prod.IsInstalled())
                            LoadDockableMenu(prod);

                        this._activationViewModel.SetAppActivationStatus(prod);
                        if (prod.IsInstalled() && prod.IsAnyActivated())
                        {
                            foreach (var app in prod.Features)
                            {
                                // Each feature needs to be installed and flagged for a toolbar,
                                // and the feature named by the SmartBrowserFree constant never
                                // gets one.
                                if (app.IsInstalled() && app.CreateRevitToolbar
                                    && app.Name != Constants.AppName.SmartBrowserFree
                                    )
                                {
                                    // Each feature has its own try, so one failed toolbar does not
                                    // stop the rest or the reload.
                                    try
                                    {
                                        createToolbarLogMsg += $"{_revitToolbarController.CreateToolbarWithoutActivatingTab(app)}\n";
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggerInternal.WriteLine("ErrId:59502590a8ae41cbb329108f46434123\nUnexpected error occurred", ex);
                                    }
                                }
                            }
                        }
                    }
                    else if (prod.Type == ProductType.Group)
                    {
                        // For a group, every child product gets menus only when the group counts
                        // as installed.
                        if (prod.IsInstalled())
                            prod.Products.ForEach(pr => LoadDockableMenu(pr));

                        // Activation status is set on every child, installed or not, before the
                        // toolbar loop reads it.
                        prod.Products.ForEach(product => { this._activationViewModel.SetAppActivationStatus(product); });

                        // Unlike the plain product branch, child toolbars here depend only on
                        // install state, not on activation.
                        foreach (var p in prod.Products)
                        {
                            if (p.IsInstalled())
                            {
                                foreach (var app in p.Features)
                                {
                                    // Same feature rules as above, with one more feature name
                                    // excluded.
                                    if (app.IsInstalled() && app.CreateRevitToolbar
                                        && app.Name != Constants.AppName.SmartBrowserFree
                                        && app.Name != "Smart Assemblies"
                                        && app.CreateRevitToolbar
                                        )
                                    {
                                        try
                                        {
                                            createToolbarLogMsg += $"{_revitToolbarController.CreateToolbarWithoutActivatingTab(app)}\n";
                                        }
                                        catch (Exception ex)
                                        {
                                            LoggerInternal.WriteLine("ErrId:207ca9fe79bc4c32833e2da070670be9\nUnexpected error occurred", ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                LoggerInternal.WriteLine(createToolbarLogMsg);

                // Read after the loop, so the activation status set above is already in place.
                var activeLicenses = this._activationViewModel.GetAllActiveLicenses();

                List<string> productGuids = new List<string>();
                List<ProductModel> products = this.AllProducts.ToList();
                // Only root products can appear in the All tools list; each stays only if its
                // Hiden flag is false after the unhiding steps below.
                List<ProductModel> allHidenProducts = products.Where(a => a.IsRootProduct).ToList();

                // *** Load product guids from active licenses ***
                ActivatedAppsRepository activatedAppsRepository = new ActivatedAppsRepository(this._eventAggregator);
                // Must run before LinensesInformation is read, which holds the license key
                // details.
                activatedAppsRepository.ReadLicenses();
                LoggerInternal.WriteLine("MessageId:9fc74001-535d-4e26-a37e-61bdcd3dc538\nLoading Product Guids From activeLicenses");
                List<MaintenanceLicenseModel> linensesInfos = activatedAppsRepository.LinensesInformation?.LicsKeysInfos;
                foreach (var activeLicense in activeLicenses)
                {
                    // Matches the license code to the activation key without regard to case; with
                    // no match, or no details at all, the cloud guid becomes an empty string.
                    var licenseKey = linensesInfos?.FirstOrDefault(x => x.Code.ToLower() == activeLicense.ActivationKey.ToLower());
                    string cloudGuid = licenseKey?.Guid;
                    if (cloudGuid == null)
                        cloudGuid = string.Empty;

                    // Maps a license's features to products. Every returned product's guid is
                    // collected, and a status of None takes the license life cycle through a
                    // numeric enum cast.
                    var prods = ProductModelExtensions.GetProductsFromLicKeyWithCompleteListOfFeatures(this._allAppsRepo.AllProducts, activeLicense.Features.ToList(), products.ToList(), cloudGuid);
                    if (prods.Any())
                    {
                        prods.ForEach(x =>
                        {
                            productGuids.Add(x.Guid);
                            if (x.ActivationStatus == AppActivationStatus.None)
                                x.ActivationStatus = (AppActivationStatus)activeLicense.LicenseLifeCycle;
                        });
                    }
                }

                // *** Unhide product only if has license
                LoggerInternal.WriteLine("MessageId:5aa50ebd-6528-4899-aebd-374cbd2b1462\nUnhiding product(s) if if has license, but hiden is store content");
                // Standalone root products are unhidden whether or not any license names them.
                allHidenProducts.ForEach(
                       x =>
                       {
                           if (x.LicenseType == LicenseType.Standalone)
                               productGuids.Add(x.Guid);
                       });

                foreach (string productGuid in productGuids)
                {
                    // Empty guids are skipped and the match ignores case. Only the first root
                    // product with that guid is unhidden; a guid with no matching root does
                    // nothing.
                    if (!string.IsNullOrEmpty(productGuid) && allHidenProducts.ToList().FirstOrDefault(a => a.Guid.ToLower() == productGuid.ToLower()) != null)
                    {
                        allHidenProducts.ToList().FirstOrDefault(a => a.Guid.ToLower() == productGuid.ToLower()).Hiden = false;
                    }
                }

                // *** Hiding unnecessary tools ***
                LoggerInternal.WriteLine("MessageId:44fbaa51-9fe9-45c1-8079-098e443e4b42\nHiding unnecessary tools from All tools tab");
                // From here on the list holds only the unhidden root products that the view will
                // show.
                allHidenProducts = allHidenProducts.Where(x => !x.Hiden).ToList();

                if (!InternetConnectionService.ServerConnectionAvailable())
                {
                    // Offline, the license-based list is replaced with installed plain products
                    // that are activated or free; groups and anything uninstalled disappear from
                    // the view.
                    allHidenProducts = products.Where(p => ((p.IsAnyActivated() || p.IsFree()) && p.IsInstalled()) && p.Type == ProductType.Product).ToList();
                }
                {
                    // *** Mark 'Recently Installed' for all Products ***
                    if (this._recentlyInstalledFeatures.Any())
                    {
                        foreach (var product in allHidenProducts)
                        {
                            if (product.IsActivatedAndInstalled() && this._recentlyInstalledFeatures.Any(x => x.AppShortName == product.AppShortName))
                            {
                                foreach (var feature in product.Features)
                                {
                                    if (this._recentlyInstalledFeatures.SelectMany(x => x.Features).Any(rec => rec.AppShortName == feature.AppShortName))
                                    {
                                        feature.RecentlyInstalled = true;
                                    }
                                }
                            }

                            // The same rule is applied one level down, to the child products of
                            // each listed product.
                            foreach (var prod in product.Products)
                            {
                                if (prod.IsActivatedAndInstalled() && this._recentlyInstalledFeatures.Any(x => x.AppShortName == prod.AppShortName))
                                {
                                    foreach (var feature in prod.Features)
                                    {
                                        if (this._recentlyInstalledFeatures.SelectMany(x => x.Features).Any(rec => rec.AppShortName == feature.AppShortName))
                                        {
                                            feature.RecentlyInstalled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The setter notifies the UI, and DisplayAllProducts then resets filter, group
                    // and tab on the new view.
                    this.ProductCollection = CollectionViewSource.GetDefaultView(allHidenProducts);
                    this.DisplayAllProducts(null);

                    // Connectivity is checked a second time here, and this notice is set only when
                    // the check fails.
                    if (!InternetConnectionService.ServerConnectionAvailable())
                    {
                        this.NotificationWindow = new NoInternetConnectionNotificationViewModel(this._eventAggregator);
                    }

                    LoggerInternal.WriteLine("MessageId:9d4c1aa92c1e43c4921593a7ef205c09\nMain window loaded");
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:09ab15683d9249fea09c6f5376332868\nUnexpected error occurred", ex);
                // Keeps the previous view if there was one; otherwise an empty view, so that
                // setting Filter later does not meet null.
                this.ProductCollection = this.ProductCollection ?? CollectionViewSource.GetDefaultView(new List<ProductModel>());
            }
        }

        /// <summary>
        /// Wraps one app as a plain product with a single feature, copying its display fields; Guid
        /// is not set here. It also appends the new product's name to the app's BelongsToProducts,
        /// so two calls add the name twice.
        /// </summary>
        public ProductModel CreateProductFromSingleApp(AppModel appModel)
        {
            ProductModel pack = new ProductModel();
            pack.Name = appModel.Name;
            pack.Type = ProductType.Product;
            pack.Description = appModel.Description;
            pack.Version = appModel.Version;
            pack.IconUrl = appModel.IconUrl;
            pack.BuyAppUrl = appModel.BuyAppUrl;
            pack.WhatsNewUrl = appModel.WhatsNewUrl;
            pack.HelpUrl = appModel.HelpUrl;
            pack.AboutProductUrl = appModel.AboutProductUrl;
            pack.Date = appModel.Date;
            pack.ProductCommerceType = appModel.AppCommerceType;
            appModel.BelongsToProducts.Add(pack.Name);
            pack.Features.Add(appModel);
            return pack;
        }

        /// <summary>
        /// My tools filter: a product passes if any part is activated, or if it is free and
        /// installed; a free product that is not installed is hidden.
        /// </summary>
        private bool FilterProducts(object obj)
        {
            var pro = (obj as ProductModel);
            return pro.IsAnyActivated() || (pro.IsFree() && pro.IsInstalled());
        }

        public void ShowMyProducts(object obj)
        {
            // Applying the predicate makes the existing view re-evaluate every item; the
            // underlying list stays unchanged.
            this.ProductCollection.Filter = new Predicate<object>(FilterProducts);
            SelectedProductGroup = null;
            AllToolsVisible = false;
        }

        /// <summary>
        /// Picks the view for a clicked product and publishes OpenViewEvent, checking in order:
        /// external help link, group in All tools, the three free tools, uninstall pending, free
        /// not installed, then licensed, trial or inactive.
        /// </summary>
        private void DisplayProductDetails(ProductModel product)
        {
            // A group with exactly one product is treated as that product, so it never opens as a
            // group.
            if (product.Type == ProductType.Group && product.Products.Count == 1)
            {
                product = product.Products.FirstOrDefault();
            }
            Type viewType = null;

            string webLink = string.Empty;

            string linkPrefix = "[external]";
            // A HelpUrl starting with "[external]" has that prefix cut off, and the rest is opened
            // with the shell's default handler; no view opens on this path.
            if (product.HelpUrl?.StartsWith(linkPrefix) ?? false)
            {
                webLink = product.HelpUrl.Substring(linkPrefix.Length);
            }

            if (!string.IsNullOrEmpty(webLink))
            {
                try
                {
                    Process.Start(new ProcessStartInfo { FileName = webLink, UseShellExecute = true });
                    LoggerInternal.WriteLine("InfoId:0dba9ba0-407a-48a9-8595-0927a9a6cce3\nOpening web page on default web browser - " + webLink);
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine("ErrId:9b0b61d1-546f-4399-917e-772ce5a7c10e\nUnexpected error occurred\nWhen opening web page on default web browser\n" + webLink, ex);
                }
                return;
            }

            // Opening a plain product clears its recent-install marks and builds each feature's
            // change log once, on first open only. It also shares that log with the product when a
            // feature has the same guid.
            if (product.Type == ProductType.Product)
            {
                foreach (var feature in product.Features)
                {
                    feature.RecentlyInstalled = false;
                    if (feature.ChangelogList == null)
                    {
                        feature.ChangelogList = new ChangeLogHelper().BuildChangeLog(feature.ChangeLogUrl);
                        if (product.Guid == feature.Guid)
                        {
                            product.ChangelogList = feature.ChangelogList;
                        }
                    }
                }
            }

            // In All tools a group is only stored, and the view switches to its member list. The
            // next click on a member then continues below with this group set; in My tools, groups
            // skip this step.
            if (product.Type == ProductType.Group && AllToolsVisible)
            {
                this._activationViewModel.SetAppActivationStatus(product);
                this.SelectedProductGroup = product;
                return;
            }

            // Handles three free tools, identified by name or guid constants, and only when they
            // are free and installed.
            if (product.IsFree() && product.IsInstalled() &&
                (product.Name == Constants.AppName.SmartBrowserFree || product.Guid.ToLower() == Constants.AppGuid.SmartBrowserFree
                || product.Name == Constants.AppName.SmartSelect || product.Guid.ToLower() == Constants.AppGuid.SmartSelect
                || product.Name == Constants.AppName.CutOpeningFree || product.Guid.ToLower() == Constants.AppGuid.CutOpeningFree))
            {
                var dockLoadingSettings = this._dockLoadingSettingsProvider.Load();

                // If this tool's first-open flag is set, the free-tool activation event goes out
                // before the details view opens.
                if (((product.Name == Constants.AppName.SmartBrowserFree || product.Guid.ToLower() == Constants.AppGuid.SmartBrowserFree) && dockLoadingSettings.SmartBrowserFreeOpenFirstTime)
                    || ((product.Name == Constants.AppName.SmartSelect || product.Guid.ToLower() == Constants.AppGuid.SmartSelect) && dockLoadingSettings.SmartSelectFreeOpenFirstTime)
                    || ((product.Name == Constants.AppName.CutOpeningFree || product.Guid.ToLower() == Constants.AppGuid.CutOpeningFree) && dockLoadingSettings.CutOpeningFreeOpenFirstTime))
                {
                    this._eventAggregator.GetEvent<StartFreeToolActivationEvent>().Publish(new StartFreeToolActivationEventArgs
                    {
                        PackName = product.Name,
                        PackGuid = this.SelectedProductGroup?.Guid,
                        PackShortName = product.AppShortName
                    });
                    viewType = typeof(ProductDetailViewModel);
                }
                else
                {
                    viewType = typeof(ProductDetailViewModel);
                    // When a group is selected, the group itself is opened and recorded as
                    // recently used in place of the clicked tool.
                    if (this.SelectedProductGroup != null)
                    {
                        if (this.SelectedProductGroup.Guid == "9E34ACA0-3892-489F-A634-9D6288DF1CE5".ToLower() || this.SelectedProductGroup.Name == "VELRIVIA Free")
                        {
                            product = SelectedProductGroup;
                            this._eventAggregator.GetEvent<AddToRecentlyUsedProductsEvent>().Publish(new AddToRecentlyUsedProductsEventArgs
                            {
                                ProductGuid = SelectedProductGroup.Guid,
                                ProductName = SelectedProductGroup.Name,
                                ProductAppShortName = SelectedProductGroup.AppShortName
                            });
                        }
                        else if (SelectedProductGroup != null)
                        {
                            product = this.SelectedProductGroup;
                            this._eventAggregator.GetEvent<AddToRecentlyUsedProductsEvent>().Publish(new AddToRecentlyUsedProductsEventArgs
                            {
                                ProductGuid = this.SelectedProductGroup.Guid,
                                ProductName = this.SelectedProductGroup.Name,
                                ProductAppShortName = this.SelectedProductGroup.AppShortName
                            });
                        }
                    }
                }
                // This path returns without clearing SelectedProductGroup, unlike the final
                // publish at the end of the method.
                this._eventAggregator.GetEvent<OpenViewEvent>().Publish(
                    new OpenViewEventArgs()
                    {
                        PackGroup = this.SelectedProductGroup,
                        Pack = product,
                        ViewModelType = viewType
                    });
                return;
            }
            else if (product.Features.Any(a => a.Uninstall && a.BelongsToProducts.Any(p => p == product.Name)))
            {
                // prevent activation and configuration if selected app was marked for uninsalling ( Mainteinance )
                this._eventAggregator.GetEvent<ShowMessageEvent>().Publish(new ShowMessageEventArgs()
                {
                    Message = string.Format(MuiHelper.TranslateText("messageAppMarkedForUninstalInSessionPleaseRestartReviToComplete", "{0} was marked for uninstall in this Revit session.\n\nPlease restart Revit to complete the uninstall first."), product.Name)
                });
                return;
            }
            else if (product.IsFree() && !product.IsInstalled())
            {
                // Opens details for a free product that is not installed yet.
                this._eventAggregator.GetEvent<OpenViewEvent>().Publish(
                    new OpenViewEventArgs()
                    {
                        PackGroup = this.SelectedProductGroup,
                        Pack = product,
                        ViewModelType = typeof(ProductDetailViewModel)
                    });
            }
            else if (product.ProductCommerceType == AppCommercialType.Hiden
                || product.IsInstalled() && (product.IsAnyActivated() || product.IsNetworkLicense())
                || product.IsFree() || product.IsAnyActivated() && !product.IsInstalled()
                )
            {
                // The exception is the product with the BimaxonIcs short name: when it is not
                // installed, it goes to the inactive view.
                if (product.AppShortName == Constants.AppShortName.BimaxonIcs && !product.IsInstalled())
                {
                    viewType = typeof(InactiveProductViewModel);
                }
                else
                {
                    viewType = typeof(ProductDetailViewModel);
                }
            }
            else if (product.ActivationStatus == AppActivationStatus.Trial && product.IsInstalled())
            {
                viewType = typeof(ProductDetailViewModel);
            }
            // 5. product is not installed - open InactiveProductViewModel view
            else
            {
                viewType = typeof(InactiveProductViewModel);
            }
            // Publish that sub product from ribbon activated
            if (viewType == typeof(ProductDetailViewModel) && product.IsInstalled() && product.IsAnyActivated() && !product.IsFree())
            {
                // The selected group is recorded when the product lists it among its
                // ProductGroups; otherwise the product itself is recorded, and only if it is a
                // root product.
                if (this.SelectedProductGroup != null && viewType == typeof(ProductDetailViewModel) &&
                    product.ProductGroups.Any(g => g.Name == this.SelectedProductGroup.Name))
                {
                    this._eventAggregator.GetEvent<AddToRecentlyUsedProductsEvent>().Publish(new AddToRecentlyUsedProductsEventArgs
                    {
                        ProductGuid = this.SelectedProductGroup.Guid,
                        ProductName = this.SelectedProductGroup.Name,
                        ProductAppShortName = this.SelectedProductGroup.AppShortName
                    });
                }
                else
                {
                    if (product.IsRootProduct && !product.IsFree())
                        this._eventAggregator.GetEvent<AddToRecentlyUsedProductsEvent>().Publish(new AddToRecentlyUsedProductsEventArgs
                        {
                            ProductGuid = product.Guid,
                            ProductName = product.Name,
                            ProductAppShortName = product.AppShortName
                        });
                }
            }
            // A group member opened in details shows the whole group instead, unless it is a
            // hidden commerce type that is not installed.
            if (this.SelectedProductGroup != null && viewType == typeof(ProductDetailViewModel) && product.ProductGroups.Any(g => g.Name == this.SelectedProductGroup.Name))
            {
                if (!(product.ProductCommerceType == AppCommercialType.Hiden && !product.IsInstalled()))
                {
                    product = this.SelectedProductGroup;
                }
            }
            this._eventAggregator.GetEvent<OpenViewEvent>().Publish(
                new OpenViewEventArgs()
                {
                    PackGroup = this.SelectedProductGroup,
                    Pack = product,
                    ViewModelType = viewType
                });
            // Cleared so the next click starts without a group.
            this.SelectedProductGroup = null;
        }

        /// <summary>
        /// Looks up by guid, then short name, then name, and returns the first hit or null. The
        /// guid argument is lowercased and compared exactly, so only lowercase stored guids can
        /// match. The search uses the repository's list, not AllProducts.
        /// </summary>
        public ProductModel GetProductByName(string guid, string name = null, string shortName = null)
        {
            ProductModel pack = null;

            if (!string.IsNullOrWhiteSpace(guid))
            {
                pack = _allAppsRepo.AllProducts.Where(a => a.Guid == guid.ToLower()).FirstOrDefault();
            }

            if (pack == null && !string.IsNullOrWhiteSpace(shortName))
            {
                pack = _allAppsRepo.AllProducts.Where(a => a.AppShortName == shortName).FirstOrDefault();
            }

            if (pack == null && !string.IsNullOrWhiteSpace(name))
            {
                pack = _allAppsRepo.AllProducts.Where(a => a.Name == name).FirstOrDefault();
            }

            return pack;
        }

        private void InstallOrUninstallProduct(ProductModel product)
        {
            // An installed product always gets the uninstall request.
            if (product.IsInstalled())
            {
                this._eventAggregator.GetEvent<UninstallProductEvent>().Publish(new UninstallProductEventArgs() { Product = product });
            }
            else if (!product.IsInstalled() && product.IsAnyActivated() || product.IsNetworkLicense())
            {
                this._eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(new DownloadAndInstallSingleProductEventArgs() { ProductName = product.Name, ProductGuid = product.Guid });
            }
        }

        /// <summary>
        /// Publishes the download request only when at least one part is already installed;
        /// otherwise the click does nothing.
        /// </summary>
        private void InstallProductCommand(ProductModel product)
        {
            if (product.IsAnyInstalled())
            {
                this._eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(new DownloadAndInstallSingleProductEventArgs() { ProductName = product.Name, ProductGuid = product.Guid });
            }
        }

        #region Dockable menus

        /// <summary>
        /// For each feature, it loads the assembly if needed and then registers its dockable menus
        /// using the current UI application from the events controller. Features whose assembly
        /// stays null are skipped.
        /// </summary>
        private void LoadDockableMenu(ProductModel product)
        {
            try
            {
                foreach (var feature in product.Features)
                {
                    // Each feature has its own try, so one broken assembly does not stop the menus
                    // of the others.
                    try
                    {
                        if (feature.Assembly == null)
                        {
                            feature.LoadAssembly();
                        }
                        if (feature.Assembly != null)
                        {
                            new DockableMenuLoader(this._eventAggregator, this._revitEventsController.UiApp).LoadMenus(feature);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerInternal.WriteLine("ErrId:d01770df4f514a279f3c4d614f0af596\nUnexpected error occurred", ex);
                    }
                }
            }
            catch { }
        }
        #endregion
    }
}
