/*
 * Drives the network licence screen: it holds the distributor URL and the network-licence switch,
 * builds NetworkLicenses from the activated-apps repository and the distributor's checkouts, and
 * lets the user borrow, release, save settings and uninstall. Coordination runs through Prism
 * events. The constructor subscribes to release, show, open and reload events, and most actions
 * publish reload or navigation events that other view models and this one react to.
 * LoadNetworkLicenseList fills NetworkLicenses, which then feeds SetBorrowedStatus, the borrow
 * command's enablement and the public helpers that stamp network activation status onto apps and
 * products. The URL is checked through IDataErrorInfo and persisted only by the save command.
 */
using Valdanix.DockLicensing;
using Valdanix.DockUtilities;
using Valdanix.MsiAppInstaller.Controllers;
using Valdanix.MsiAppInstaller.Models;
using Valdanix.DrareVan.Activation.Events;
using Valdanix.DrareVan.Activation.Services;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Services;
using Prism.Events;
using Sp.Agent.Distributor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Models.ExtensionMethods;

namespace Valdanix.DrareVan.Activation.NLM
{
    public class NLMViewModel : ModelBase, IViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Backing value for DistributorUrl, first loaded from DistributorConfigurationRepository
        /// in the constructor and written back only by Save.
        /// </summary>
        private string _distributorUrl;

        /// <summary>
        /// Filled once in the constructor from SpAgentDecorator.GetLicenseCount. If that call
        /// throws, it stays 0 and the error is only logged.
        /// </summary>
        private int _licenseCount;

        public Dispatcher ParentDispatcher { get; set; }

        public RelayCommandWithRS TestConnectionCommand { get; private set; }
        public RelayCommandWithRS BorrowLicenseCommand { get; private set; }
        public ICommand ReleaseLicenseCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand EditNlmDataCommand { get; private set; }
        public ICommand OpenProductDetailsCommand { get; }
        public RelayCommandWithRS SaveCommand { get; private set; }
        public RelayCommand CloseNlmCommand { get; private set; }
        public ICommand EnableItemSelectionCommand { get; private set; }
        public ICommand DisableSelectionCommand { get; private set; }
        public RelayCommandWithRS UninstallCommand { get; private set; }



        /// <summary>
        /// Rebuilt from scratch by LoadNetworkLicenseList, which clears it first. It stays empty
        /// until that method runs, because the constructor does not load it.
        /// </summary>
        public ObservableCollection<LicenseListItemModel> NetworkLicenses { get; private set; }
        /// <summary>
        /// The constructor attaches OnSelectedLicensesCollectionChanged to the collection it
        /// creates, so SelectedLicensesCount and _selectedProducts follow changes to that instance
        /// only.
        /// </summary>
        public ObservableCollection<LicenseListItemModel> SelectedLicenses { get; set; }

        private IEventAggregator _eventAggregator;
        private ActivatedAppsRepository _activatedAppsRep;
        private IAllAppsRepository _allAppsRep;

        private bool _useNetworkLicenses;
        /// <summary>
        /// Setting this changes only the in-memory flag. It reaches SettingsModel only through
        /// SaveSettings, and CloseNlm resets it from SettingsModel, which drops an unsaved toggle.
        /// </summary>
        public bool UseNetworkLicenses
        {
            get => _useNetworkLicenses;
            set
            {
                _useNetworkLicenses = value;
                OnPropertyChanged(nameof(UseNetworkLicenses));
            }
        }

        private bool _editNlmData;
        /// <summary>
        /// Mirrors the saved network-licence flag after construction, save and close. EditNlm
        /// forces it on so the settings can be edited.
        /// </summary>
        public bool EditNlmData
        {
            get => _editNlmData;
            set
            {
                _editNlmData = value;
                OnPropertyChanged(nameof(EditNlmData));
            }
        }

        public string DistributorUrl
        {
            get => _distributorUrl;
            set
            {
                _distributorUrl = value;
                OnPropertyChanged(nameof(DistributorUrl));
            }
        }

        public int LicenseCount
        {
            get => _licenseCount;
            set
            {
                _licenseCount = value;
                OnPropertyChanged(nameof(LicenseCount));
            }
        }

        private int _selectedLicensesCount;
        public int SelectedLicensesCount
        {
            get { return _selectedLicensesCount; }
            set
            {
                _selectedLicensesCount = value;
                OnPropertyChanged(nameof(SelectedLicensesCount));
            }
        }

        private bool _canSelectItems;
        /// <summary>
        /// Turned on by EnableItemSelectionCommand, and turned off by DisableSelectionCommand and
        /// after an uninstall starts.
        /// </summary>
        public bool CanSelectItems
        {
            get { return _canSelectItems; }
            set
            {
                _canSelectItems = value;
                OnPropertyChanged(nameof(CanSelectItems));
            }
        }
        /// <summary>
        /// Static prompt text built from the translated message and ValidUrlExample. It is computed
        /// once, when the type is initialised.
        /// </summary>
        public static string DistributorUrlPrompt = string.Format(MuiHelper.TranslateText("messageEnterDistributorUrl", "Please enter Distributor URL (e.g. \"{0}\")"), ValidUrlExample);

        /// <summary>
        /// Accepts only an absolute URL whose scheme is plain http and whose port is written out
        /// and differs from 80. An http address with an explicit port such as 8731 passes. The same
        /// host with no port gets the default port and fails, and any https address fails on the
        /// scheme check.
        /// </summary>
        public bool HasValidDistributorUrl(object obj) =>
            Uri.TryCreate(DistributorUrl, UriKind.Absolute, out Uri result) && result.Scheme == Uri.UriSchemeHttp && !result.IsDefaultPort;


        private IViewModel _currentContent;
        public IViewModel CurrentContent
        {
            get => _currentContent;
            set
            {
                _currentContent = value;
                OnPropertyChanged(nameof(CurrentContent));
            }
        }

        private bool _isBorrowed;
        public bool IsBorrowed
        {
            get => _isBorrowed;
            set
            {
                _isBorrowed = value;
                OnPropertyChanged(nameof(IsBorrowed));
            }
        }
        /// <summary>
        /// Products derived from the licences in SelectedLicenses.
        /// OnSelectedLicensesCollectionChanged rebuilds it on every change, and CanUninstall and
        /// StartUninstall read it.
        /// </summary>
        private List<ProductModel> _selectedProducts = new List<ProductModel>();
        public NLMViewModel(IEventAggregator eventAggregator, ActivatedAppsRepository activatedAppsRepo, IAllAppsRepository allAppsRepo)
        {
            _eventAggregator = eventAggregator;
            _activatedAppsRep = activatedAppsRepo;
            _allAppsRep = allAppsRepo;

            // ReleaseLicenseEvent is routed to the parameterless overload, which forwards to
            // ReleaseLicense(object).
            _eventAggregator.GetEvent<ReleaseLicenseEvent>().Subscribe(ReleaseLicense);

            // Any view can bring this screen back to its main content by publishing
            // ShowNlmMainViewEvent, for example after a child view model had replaced
            // CurrentContent.
            _eventAggregator.GetEvent<ShowNlmMainViewEvent>().Subscribe(() => CurrentContent = this);
            _eventAggregator.GetEvent<OpenNlmWindow>().Subscribe(ShowNlmWindow);
            // Every reload of activated apps, including the ones this class publishes itself,
            // rebuilds the network licence list.
            _eventAggregator.GetEvent<ReloadActivatedAppsEvent>().Subscribe(LoadNetworkLicenseList);

            SelectedLicenses = new ObservableCollection<LicenseListItemModel>();
            SelectedLicenses.CollectionChanged += OnSelectedLicensesCollectionChanged;

            //Default
            _canSelectItems = false;
            // The view model serves as its own initial content. ShowAvailableCheckouts later swaps
            // in an AvailableCheckoutsViewModel.
            CurrentContent = this;

            // Connection testing is enabled only for a valid http URL with an explicit port, so
            // TestConnection can build its Uri directly.
            TestConnectionCommand = new RelayCommandWithRS(TestConnection, HasValidDistributorUrl);
            BorrowLicenseCommand = new RelayCommandWithRS(ShowAvailableCheckouts, CanBorrowLicense);
            ReleaseLicenseCommand = new RelayCommand(ReleaseLicense);
            CancelCommand = new RelayCommand(GoBackToActivationView);
            // Saving is also allowed with an empty URL, so the distributor configuration can be
            // cleared.
            SaveCommand = new RelayCommandWithRS(SaveSettings, HasValidDistributorUrlOrEmpty);
            CloseNlmCommand = new RelayCommand(CloseNlm);
            EditNlmDataCommand = new RelayCommand(EditNlm);
            OpenProductDetailsCommand = new RelayCommand<LicenseListItemModel>(OpenProductDetails);
            EnableItemSelectionCommand = new RelayCommand(EnableItemSelection);
            DisableSelectionCommand = new RelayCommand(DisableSelection);
            UninstallCommand = new RelayCommandWithRS(StartUninstall, CanUninstall);
            NetworkLicenses = new ObservableCollection<LicenseListItemModel>();

            // The URL and the licence count are loaded in separate try blocks, so a failure in one
            // still lets the other load.
            try
            {
                DistributorUrl = DistributorConfigurationRepository.Load();
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:842cd0e927e7434b80e92ec34e5ebd71\nUnexpected error occurred", e);
            }

            try
            {
                LicenseCount = SpAgentDecorator.GetLicenseCount();
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:d3235485452c4aaba55a7cbe3a322593\nUnexpected error occurred", e);
            }

            // Reads the stored flag straight into the field, skipping the property's change
            // notification. EditNlmData then starts in the same state.
            _useNetworkLicenses = SettingsModel.UseNetworkLicences;
            EditNlmData = _useNetworkLicenses;
        }
        /// <summary>
        /// The getter ignores _canBorrow and evaluates CanBorrowLicense on each read.
        /// </summary>
        public bool CanBorrow
        {
            get
            {
                return CanBorrowLicense(null);
            }
            set
            {
                _canBorrow = value;
                OnPropertyChanged(nameof(CanBorrow));
            }
        }

        private bool CanBorrowLicense(object obj)
        {
            // Borrowing needs all three conditions: the server reachable, at least one network
            // licence listed, and network licences switched on. The short-circuit order means the
            // connection check runs first.
            return InternetConnectionService.ServerConnectionAvailable() && NetworkLicenses.Count > 0 && UseNetworkLicenses;
        }

        /// <summary>
        /// The command's CanUninstall check requires at least one selected licence and a matching
        /// installed product, so _selectedProducts is not empty when this runs through
        /// UninstallCommand.
        /// </summary>
        private void StartUninstall(object obj)
        {
            //Start Uninstall Process
            if (_selectedProducts.Count > 1)
            {
                //launch uninstall multiple
                _eventAggregator.GetEvent<UninstallMultipleProductsEvent>()
                    .Publish(new UninstallMultipleProductsEventArgs()
                    {
                        ProductsToUninstall = _selectedProducts
                    });
            }
            else
            {
                // With exactly one product, the full product is looked up again in the all-apps
                // repository by its guid, name and short name before being published.
                _eventAggregator.GetEvent<UninstallProductEvent>()
                    .Publish(new UninstallProductEventArgs()
                    {
                        Product = _allAppsRep.GetProductByName(_selectedProducts[0].Guid, _selectedProducts[0].Name, _selectedProducts[0].AppShortName)
                    });
            }
            // Selection mode ends once the uninstall event is published, but SelectedLicenses
            // itself is left unchanged here.
            CanSelectItems = false;
        }

        //if any of the items is borrowed, set NLM button as Borrowed
        public void SetBorrowedStatus()
        {
            try
            {
                // The flag is recomputed from scratch on each call, so once no item is borrowed
                // after a release, IsBorrowed turns back off.
                if (NetworkLicenses.Any(p=> p.IsBorrowed))
                {
                    IsBorrowed = true;
                }
                else
                {
                    IsBorrowed = false;
                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:32ba96b841a147be9aacdb86a2179498\nUnexpected error occurred", e);
            }

        }

        /// <summary>
        /// Returns true only when a licence is selected and at least one derived product is
        /// installed with no feature already marked for uninstall. A selection whose only product
        /// has one feature with Uninstall set returns false.
        /// </summary>
        private bool CanUninstall(object obj)
        {
            if (SelectedLicensesCount > 0)
            {
                return _selectedProducts.Any(a =>
                    a.IsInstalled() && a.Features.All(f => f.Uninstall == false)
                );
            }

            return false;
        }

        private void OnSelectedLicensesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The count is refreshed before the product list so that CanUninstall sees both
            // together.
            SelectedLicensesCount = SelectedLicenses.Count();

            _selectedProducts.Clear();
            foreach (LicenseListItemModel license in SelectedLicenses)
            {
                // Each selected licence contributes the products named by its feature short names.
                // The list is cleared first, so removing a licence also drops its products.
                List<ProductModel> productsFromLicense = _allAppsRep.AllProducts.GetProductsByAppShortNames(license.Features, false);
                _selectedProducts.AddRange(productsFromLicense);
            }
        }

        /// <summary>
        /// Leaving selection mode clears both the visible selection and the derived product list.
        /// Clearing SelectedLicenses also fires the change handler.
        /// </summary>
        private void DisableSelection(object obj)
        {
            CanSelectItems = false;
            
            SelectedLicenses.Clear();
            _selectedProducts.Clear();
        }

        private void EnableItemSelection(object obj)
        {
            CanSelectItems = true;
        }

        /// <summary>
        /// Publishes the licence together with its full product, so the details view receives both
        /// without another lookup.
        /// </summary>
        private void OpenProductDetails(LicenseListItemModel lic)
        {
            _eventAggregator.GetEvent<OpenProductDetailsFromActivationEvent>()
                    .Publish(new OpenProductDetailsFromActivationEventArgs()
                    {
                        License = lic,
                        Product = lic.ProductFull
                    });
        }

        /// <summary>
        /// Refreshes the borrowed flag before showing the main content, so the button style matches
        /// the current list.
        /// </summary>
        public void ShowNlmWindow()
        {
            SetBorrowedStatus(); //Update the button style if some item is borrowed
            CurrentContent = this;
        }

        /// <summary>
        /// Does nothing when network licences are off or when no listed licence covers the app.
        /// </summary>
        public void SetAppNetworkActivationStatus(AppModel app)
        {
            try
            {
                if (_useNetworkLicenses)
                {
                    // Feature names are lower-cased before being compared with
                    // AppShortNameInternal, which is used as is. The first licence that contains
                    // the app wins.
                    LicenseListItemModel networkLicense = NetworkLicenses.Where(l => l.Features.Any(f => f?.ToLower() == app.AppShortNameInternal)).FirstOrDefault();
                    if (networkLicense != null)
                    {
                        // A non-free app takes the licence's expiry date as ValidUntil. A free app
                        // is only marked Activated with LicenseType.Unknown, and ValidUntil is
                        // left untouched.
                        if (app.AppCommerceType != AppCommercialType.Free)
                        {
                            app.ActivationStatus = AppActivationStatus.NetworkActivated;
                            app.LicenseType = LicenseType.Borrowed;
                            app.ValidUntil = networkLicense.LicExpirationDate;
                        }
                        else
                        {
                            app.ActivationStatus = AppActivationStatus.Activated;
                            app.LicenseType = LicenseType.Unknown;
                        }
                    }

                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:a74ad00c83fc4e989f6844f95dc81960\nUnexpected error occurred", e);
            }
        }

        /// <summary>
        /// Sets a product's network activation in the same way as SetAppNetworkActivationStatus,
        /// except that the match is on the product rather than on a feature name.
        /// </summary>
        public void UpdateProductNetworkActivationStatus(ProductModel product)
        {
            try
            {
                if (_useNetworkLicenses)
                {
                    // A licence matches when its product name equals the product's name or when
                    // its full product has the same Guid. The null-conditional handles licences
                    // without a ProductFull.
                    LicenseListItemModel networkLicense = NetworkLicenses.Where(l => l.ProductName == product.Name || l.ProductFull?.Guid == product.Guid ).FirstOrDefault();
                    if (networkLicense != null)
                    {
                        if (product.ProductCommerceType != AppCommercialType.Free)
                        {
                            product.ActivationStatus = AppActivationStatus.NetworkActivated;
                            product.LicenseType = LicenseType.Borrowed;
                            product.ValidUntil = networkLicense.LicExpirationDate;
                        }
                        else
                        {
                            product.ActivationStatus = AppActivationStatus.Activated;
                            product.LicenseType = LicenseType.Unknown;
                        }
                    }
                    else
                    {
                        // When no listed licence matches, the product still counts as network
                        // activated if every one of its features is already both Borrowed and
                        // NetworkActivated.
                        var allProductFeaturesBorrowed = product.Features.All(x => x.LicenseType == LicenseType.Borrowed && x.ActivationStatus == AppActivationStatus.NetworkActivated );
                        if (allProductFeaturesBorrowed)
                        {
                            product.ActivationStatus = AppActivationStatus.NetworkActivated;
                            product.LicenseType = LicenseType.Borrowed;
                            // Uses the first feature's ValidUntil as the product's date.
                            product.ValidUntil = product.Features.FirstOrDefault().ValidUntil;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:741ef1d5ceb8450fb2a28ec0e0295a00\nUnexpected error occurred", e);
            }
        }

        public void LoadNetworkLicenseList()
        {
            try
            {
                // The list is cleared before the setting and URL checks, so switching network
                // licences off or blanking the URL leaves it empty.
                NetworkLicenses.Clear();
                    
                if (_useNetworkLicenses && !string.IsNullOrWhiteSpace(DistributorUrl))
                {
                    LoggerInternal.WriteLine("InfoId:331ea806-321a-446c-aa04-cc4b75de439f" + "\nCall ReadLicenses()" + "\nNLMViewModel - LoadNetworkLicenseList()");
                    // ReadLicenses refreshes the repository, and NetworkLicenses is read from it
                    // right afterwards. Each entry is a list of feature short names.
                    _activatedAppsRep.ReadLicenses();

                    var networkLicensesSet = _activatedAppsRep.NetworkLicenses;
                    LoggerInternal.WriteLine("InfoId:39e9d7a2-3250-47e6-a9f1-8ad1dc8dd2ac" + "\nnetworkLicensesSet count: " + (networkLicensesSet?.Count.ToString() ?? "null"));

                    try
                    {
                        LoggerInternal.WriteLine("InfoId:47c0374c-d4ff-4be3-9db3-35735ec16ff2" + "\nCall diagnostics Result");


                        // One diagnostics run against the distributor decides, for every licence
                        // set, whether to use the live available checkouts or only the local
                        // current checkout. A malformed URL makes the Uri constructor throw into
                        // the inner catch.
                        DiagnosticsResult diagRes = DistributorDiagnosticsHelper.GetDiagnosticsInformation(new Uri(DistributorUrl));

                        LoggerInternal.WriteLine("Get networkProducts List");
                        // A null set ends the method before SetBorrowedStatus, leaving the list
                        // empty and IsBorrowed unchanged.
                        if (networkLicensesSet == null)
                        {
                            LoggerInternal.WriteLine("ErrId:85d0c779-3652-4370-b3a5-0021eb6b3485\n(networkLicensesSet == null)");
                            return;
                        }

                        //Create Network Activation items for Network Licenses
                        foreach (List<string> networkLicense in networkLicensesSet)
                        {
                            LoggerInternal.WriteLine("InfoId:9b9570be-cac0-4a60-a007-e9f56681d5a1\nGet licenses from networkLicensesSet");
                            // Maps the short names of one licence set to catalogue products.
                            // Several products can come from one set.
                            List<ProductModel> networkProducts = _allAppsRep.AllProducts.GetProductsByAppShortNames(networkLicense);


                            // Online branch: the distributor answered all verifications.
                            if (diagRes.AllVerificationsPassed)
                            {


                                // Available checkouts are fetched again for each licence set. A
                                // null result adds no items for that set, but the borrowed marking
                                // below still runs.
                                List<AvailableCheckoutDetails> availableCheckout = SpDistributorDecorator.GetAvailableCheckouts();
                                if(availableCheckout != null)
                                {
                                    foreach (ProductModel product in networkProducts)
                                    {
                                        // Free products get no network licence item.
                                        if (!product.IsFree())
                                        {
                                            // The item's features are the product's single-app
                                            // short names, not the raw licence set. Matching and
                                            // borrowed marking both use this list.
                                            var featuresList = product.GetSingleApps().Select(f => f.AppShortName).ToList();
                                            // Null means no available checkout covers these
                                            // features, and the product is then left out of the
                                            // list.
                                            var NetLic = CreateNetworkLicenseListItem(product, featuresList, availableCheckout);
                                            if (NetLic != null)
                                            {
                                                NetworkLicenses.Add(NetLic);

                                            }
                                        }

                                    }
                                }

                                //also get current checkout from the server (if the license is being borrowed)
                                CurrentCheckoutDetails checkout = SpDistributorDecorator.GetCurrentCheckout();
                                if (checkout != null)
                                {
                                    // An item counts as borrowed when every one of its features is
                                    // in the current checkout. For example, an item with features
                                    // a and b is marked borrowed by a checkout holding a, b and c,
                                    // but not by one holding only a. This pass runs once per
                                    // licence set, over all items collected so far.
                                    foreach (var item in NetworkLicenses.Where(l => l.Features.All(checkout.Features.Contains)))
                                    {
                                        item.BorrowedUntil = checkout.ValidUntil.ToString("dd MMM yyyy");
                                        item.IsBorrowed = true;
                                    }
                                }

                                // Refreshes the borrowed flag after each licence set in the loop.
                                SetBorrowedStatus(); //Update the button style if some item is borrowed
                            }
                            else
                            {
                                // Offline branch: without passing diagnostics, items can only come
                                // from the checkout already held locally. With no such checkout,
                                // nothing is added.
                                CurrentCheckoutDetails checkout = SpDistributorDecorator.GetCurrentCheckout();
                                if (checkout != null)
                                {
                                    foreach (var product in networkProducts)
                                    {
                                        if (!product.IsFree())
                                        {
                                            var featuresList = product.GetSingleApps().Select(f => f.AppShortName).ToList();
                                            // Builds the item from the current checkout instead of
                                            // the distributor's available list. It returns null
                                            // when that checkout does not cover the features.
                                            var NetLic = CreateNetworkLicenseListItemOffline(product, featuresList, checkout);
                                            if (NetLic != null)
                                            {
                                                NetworkLicenses.Add(NetLic);
                                            }
                                        }
                                    }
                                    //set the BorrowedUntil date 
                                    foreach (var item in NetworkLicenses.Where(l => l.Features.All(
                                        f => checkout.Features.Any(
                                            c => c == f))))
                                    {
                                        // Applies the same all-features-in-checkout rule as the
                                        // online branch.
                                        item.BorrowedUntil = checkout.ValidUntil.ToString("dd MMM yyyy");
                                        item.IsBorrowed = true;
                                    }
                                }
                                // Refreshes the borrowed flag even when no checkout exists, so
                                // IsBorrowed drops to false.
                                SetBorrowedStatus(); //Update the button style if some item is borrowed

                            }


                        }
                    }
                    catch (Exception e)
                    {
                        // Errors from diagnostics, checkout queries or item building end the loop
                        // early, and the items added so far stay in the list.
                        LoggerInternal.WriteLine("ErrId:71ece5e67480412c8ec652e24d957a3a\nUnexpected error occurred", e);
                    }
                }
            }
            catch (Exception e)
            {
                // The outer catch covers ReadLicenses and the clear, and leaves the list as far as
                // it got.
                LoggerInternal.WriteLine("ErrId:4c926f1d54ba4f769ba57151d3cf7962\nUnexpected error occurred", e);
            }
        }

        /// <summary>
        /// Returns null when no available checkout matches the features. Otherwise it returns a
        /// network item whose expiry comes from that checkout.
        /// </summary>
        private LicenseListItemModel CreateNetworkLicenseListItem(ProductModel product, List<string> features, List<AvailableCheckoutDetails> availableCheckout)
        {
            var NetLic = new LicenseListItemModel();
            // The literal "Network" key is what identifies this item as a network licence item.
            NetLic.LicenseKey = "Network";
            NetLic.Features = features;
            NetLic.ProductName = product.Name;
            NetLic.ProductFull = product;
            NetLic.IsInstalled = product.IsInstalled();

            // AvailableCheckoutFinder decides which available checkout covers the given features.
            AvailableCheckoutFinder finder = new AvailableCheckoutFinder();
            AvailableCheckoutDetails matchingCheckout = finder.FindMatchingCheckout(features, availableCheckout);


            if (matchingCheckout != null)
            {
                var date = matchingCheckout.AvailableUntil; 
                NetLic.ExpirationDate = matchingCheckout.AvailableUntil.ToString("dd MMM yyyy");
                NetLic.LicExpirationDate = matchingCheckout.AvailableUntil;

                // Fractional days from now until the checkout ends, compared with a 365-day
                // threshold.
                var dayCount = (date - DateTime.Now).TotalDays;
                // A checkout ending 30 days from now gives 30, which is 365 or less, so the item
                // is NetworkActivated. One ending 500 days from now gives 500, which is over 365,
                // so the item is NetworkActivatedUnlimited.
                NetLic.ActivationStatus = dayCount <= 365 ? AppActivationStatus.NetworkActivated : AppActivationStatus.NetworkActivatedUnlimited;
            }
            else
            {
                return null;
            }

            return NetLic;
        }

        /// <summary>
        /// Offline counterpart of CreateNetworkLicenseListItem. It takes its dates from the current
        /// checkout's ValidUntil instead of an available checkout, returns null when the finder
        /// finds no match, and applies the same 365-day rule.
        /// </summary>
        private LicenseListItemModel CreateNetworkLicenseListItemOffline(ProductModel product, List<string> features, CurrentCheckoutDetails checkout)
        {
            var NetLic = new LicenseListItemModel();
            NetLic.LicenseKey = "Network";
            NetLic.Features = features;
            NetLic.ProductName = product.Name;
            NetLic.ProductFull = product;
            NetLic.IsInstalled = product.IsInstalled();

            AvailableCheckoutFinder finder = new AvailableCheckoutFinder();
            // FindMatchingCheckoutOffline checks the single current checkout against the features,
            // rather than searching a list.
            CurrentCheckoutDetails matchingCheckout = finder.FindMatchingCheckoutOffline(features, checkout);


            if (matchingCheckout != null)
            {
                var date = matchingCheckout.ValidUntil;
                NetLic.ExpirationDate = matchingCheckout.ValidUntil.ToString("dd MMM yyyy");
                NetLic.LicExpirationDate = matchingCheckout.ValidUntil;

                var dayCount = (date - DateTime.Now).TotalDays;
                NetLic.ActivationStatus = dayCount <= 365 ? AppActivationStatus.NetworkActivated : AppActivationStatus.NetworkActivatedUnlimited;
            }
            else
            {
                return null;
            }

            return NetLic;
        }

        /// <summary>
        /// Closing discards any unsaved switch change by reloading the flag from SettingsModel, and
        /// then returns to the licence manager.
        /// </summary>
        private void CloseNlm(object obj)
        {
            UseNetworkLicenses = SettingsModel.UseNetworkLicences;
            EditNlmData = _useNetworkLicenses;
            _eventAggregator.GetEvent<OpenLicenseManagerEvent>().Publish();
        }

        private void EditNlm(object obj)
        {
            EditNlmData = true;
        }

        /// <summary>
        /// Resets this screen's content before navigating, so the next visit starts on the main
        /// view rather than on a child view model.
        /// </summary>
        private void GoBackToActivationView(object obj)
        {
            CurrentContent = this;
            _eventAggregator.GetEvent<OpenActivationViewEvent>()
                .Publish(new OpenActivationViewEventArgs()
                {
                    ViewModelType = typeof(ActivationViewModel)
                });
        }

        /// <summary>
        /// The borrow button works as a toggle. An active checkout is released, and otherwise the
        /// list of available checkouts is shown.
        /// </summary>
        private void ShowAvailableCheckouts(object obj)
        {
            try
            {
                // Asking the distributor for the current checkout decides the branch, so the
                // result follows the server rather than IsBorrowed.
                if (SpDistributorDecorator.GetCurrentCheckout() != null)
                {
                    ReleaseLicense(null);
                }
                else
                {
                    // Replaces this view with a new AvailableCheckoutsViewModel.
                    // ShowNlmMainViewEvent or CancelCommand brings the main content back.
                    CurrentContent = new AvailableCheckoutsViewModel(_eventAggregator, _allAppsRep);
                }

                SetBorrowedStatus(); //Update the button style if some item is borrowed
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:1de1a9b8dc9744f5b6205c51e161b2b6\nUnexpected error occurred", e);
            }
        }

        /// <summary>
        /// Parameterless form used for the ReleaseLicenseEvent subscription.
        /// </summary>
        private void ReleaseLicense()
        {
            ReleaseLicense(null);
        }
        /// <summary>
        /// Checks in the current checkout when there is one, then reloads. The reload steps run
        /// even if the check-in threw, because they sit after the catch.
        /// </summary>
        private void ReleaseLicense(object obj)
        {
            try
            {
                if (SpDistributorDecorator.GetCurrentCheckout() != null)
                {
                    CurrentCheckoutViewModel model = new CurrentCheckoutViewModel(_eventAggregator);
                    // Checkin is called only when the new CurrentCheckoutViewModel reports at
                    // least one feature.
                    if (model != null && model.Features != null && model.Features.Count > 0) model.Checkin(null);
                }
                SetBorrowedStatus(); //Update the button style if some item is borrowed
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:88ab0e5657cf43f98f96bd63ca83c93f\nUnexpected error occurred", e);
            }
            // This instance subscribes to ReloadActivatedAppsEvent in the constructor, so
            // publishing it also reaches LoadNetworkLicenseList through that subscription, in
            // addition to the direct call below.
            _eventAggregator.GetEvent<ReloadActivatedAppsEvent>().Publish();
            LoadNetworkLicenseList();
        }

        /// <summary>
        /// True for a valid distributor URL or an exact empty string. A null URL fails both checks.
        /// </summary>
        private bool HasValidDistributorUrlOrEmpty(object obj) => HasValidDistributorUrl(null) || string.Empty == DistributorUrl;

        /// <summary>
        /// Shows the diagnostics messages with an information icon when all verifications pass and
        /// a warning icon otherwise.
        /// </summary>
        private void TestConnection(object obj)
        {
            DiagnosticsResult diagRes = DistributorDiagnosticsHelper.GetDiagnosticsInformation(new Uri(DistributorUrl));
            MessageBox.Show(diagRes.GetAllMessagesAsString(), MuiHelper.TranslateText("labelNlmService", "NLM Service"),
                MessageBoxButton.OK, diagRes.AllVerificationsPassed ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }

        /// <summary>
        /// Stops at Save's result, so a declined "save anyway" prompt leaves the settings, registry
        /// options and the open screen unchanged.
        /// </summary>
        private void SaveSettings(object obj)
        {
            if (Save())
            {
                // The network-licence flag is stored before the options are written, so
                // WriteOptionsToRegister sees the new value.
                SettingsModel.UseNetworkLicences = _useNetworkLicenses;
                

                OptionsController.WriteOptionsToRegister();

                EditNlmData = _useNetworkLicenses;
                // Reloads the list with the saved URL and flag before other views are told to
                // reload.
                LoadNetworkLicenseList();

                // These reloads fan out to the activated apps, the full product list and the dock
                // settings. The first one also reaches LoadNetworkLicenseList again through this
                // class's own subscription.
                _eventAggregator.GetEvent<ReloadActivatedAppsEvent>().Publish();
                _eventAggregator.GetEvent<ReloadAllProductsEvent>().Publish();
                _eventAggregator.GetEvent<UpdateDockSettingsEvent>().Publish();

                //Close NLM after Save
                CloseNlm(null);
            }
        }
        
        /// <summary>
        /// Returns false only when the user declines the prompt. An empty or invalid URL skips
        /// diagnostics and is saved directly.
        /// </summary>
        private bool Save()
        {
            // Diagnostics run only for a URL that passes HasValidDistributorUrl. Otherwise there
            // is nothing the Uri constructor can reliably parse.
            if (HasValidDistributorUrl(null))
            {
                DiagnosticsResult diagRes = DistributorDiagnosticsHelper.GetDiagnosticsInformation(new Uri(DistributorUrl));
                if (!diagRes.AllVerificationsPassed)
                {
                    if (MessageBox.Show(diagRes.GetAllMessagesAsString() + "\n\n" + MuiHelper.TranslateText("messageSaveConfigurationAnyway", "Do you want to save this configuration anyway?"), MuiHelper.TranslateText("labelNlmService", "NLM Service"),
                            MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }
            }

            // Passes the whole view model to the repository, which saves the current
            // DistributorUrl, even when the URL is empty.
            DistributorConfigurationRepository.Save(this);
            return true;
        }

        /// <summary>
        /// Example address shown in both the prompt and the URL error message.
        /// </summary>
        private const string ValidUrlExample = "http://licensingserver:8731";

        /// <summary>
        /// IDataErrorInfo indexer. Only DistributorUrl can report an error, and only while network
        /// licences are in use.
        /// </summary>
        public string this[string columnName] 
        {
            get
            {
                // With network licences on, a URL without an explicit port or with https returns
                // the message. An empty URL, or any URL while the switch is off, returns null.
                if (columnName == "DistributorUrl" && !HasValidDistributorUrlOrEmpty(null) && UseNetworkLicenses)
                {
                    return string.Format(MuiHelper.TranslateText("messageIncorectUrlFormat", "Incorrect URL format\nPlease enter full Distributor URL, including the port number (e.g. \"{0}\")"), ValidUrlExample);
                }

                return null;
            }
        }

        /// <summary>
        /// The object-level error is the same as the DistributorUrl error, so the whole view model
        /// is invalid exactly when that field is.
        /// </summary>
        public string Error => this["DistributorUrl"];
        /// <summary>
        /// Written by the CanBorrow setter but never read by its getter.
        /// </summary>
        private bool _canBorrow;
    }
}
