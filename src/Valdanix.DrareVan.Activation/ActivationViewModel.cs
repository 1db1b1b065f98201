/*
 * Drives the license activation screen: it holds the typed activation key, a set of mode flags and
 * the child view model currently on screen, and switches among key entry, trial request, free-tool
 * registration, license management, network license and advanced option views. Work is wired
 * through Prism events: LoadEvents subscribes to requests to open a view, continue activation,
 * manage licenses and borrow a license, and most outcomes are published as error, cancel,
 * completion or download events instead of being shown here. Load has to run first, because it
 * builds the activated-apps repository, the client-info repository and the license list and
 * network license child view models that many later methods use without a null check. Key
 * activation goes through SpAgentDecorator, then licenses are re-read and any key that vanished is
 * activated again. A trial request posts client data to a web service and decrypts the returned
 * code into ActivationKey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Ac.Licensing.Models;
using Ac.Mui;
using Valdanix.DockLicensing;
using Valdanix.DrareVan.Activation.ActivationControllers;
using Valdanix.DrareVan.Activation.Events;
using Valdanix.DrareVan.Activation.MainViewModel;
using Valdanix.DrareVan.Activation.Models;
using Valdanix.DrareVan.Activation.NLM;
using Valdanix.DrareVan.Activation.Services;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Constants = Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.DrareVan.Services.WebServices;
using Ac.Dock.AppRemover.Utils;
using Valdanix.DrareVan.Style.ValidationUtils;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Events;
using Sp.Agent;
using Sp.Agent.Activation;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Activation view model that also acts as its own content template: CurrentContentTemplate is
    /// set to this whenever the main key-entry or management view should show. Error and the string
    /// indexer give per-field validation, and only the ActivationKey field is checked.
    /// </summary>
    public class ActivationViewModel : ViewModelBaseWithUIValidation, IActivationViewModel
    {
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Client-info repository, created in Load or lazily in StartTrial. StartActivation checks
        /// whether its Load() result carries ClientInfo to decide between the client-info form and
        /// real activation.
        /// </summary>
        private IRepository<ClientInfoProvider> _clientInfoProvider;
        /// <summary>
        /// Shared license store. The same instance is passed to the license list and network
        /// license view models so all three read one license list. It is created in Load, or lazily
        /// in StartActivation and ActivateAppsAsync when still null.
        /// </summary>
        private ActivatedAppsRepository _activatedAppsRepository;
        /// <summary>
        /// Backing field for CurrentContentTemplate, the child view model the view renders.
        /// </summary>
        private IViewModel _currentContentTemplate;
        /// <summary>
        /// Network license view model, built in Load. ManageLicenses, GetNetworkLicenses and the
        /// Suite branch of SetAppActivationStatus use it without a null check.
        /// </summary>
        private NLMViewModel _nlm;
        private ClientInfoViewModel _clientInfoViewModel;
        /// <summary>
        /// License list view model, built in Load or lazily in SetAppActivationStatus and
        /// ActivateAppsAsync. Refresh, ManageLicenses, CloseLicenseManager and Deactivate
        /// dereference it directly.
        /// </summary>
        private LicenseListViewModel _licenseListViewModel;
        private ManualActivationViewModel _manualActivationModel;
        private AdvancedOptionsViewModel _advancedOptionsVm;
        private bool _trialConfirmationVisible;
        private bool _isTrialMode;
        private bool _isFreeToolRegistration;
        private bool _isLicenseManagement;
        private bool _isNetworkManagementMode;

        /// <summary>
        /// Display name of the pack targeted by the current trial or free-tool flow. StartTrial and
        /// StartFreeToolRegistration set it after Refresh has cleared it to an empty string.
        /// </summary>
        private string _packToBeActivatedName;
        /// <summary>
        /// Short name used only in product lookups. StartFreeToolRegistration sets it, but Refresh
        /// does not clear it, so it keeps the last registration's value.
        /// </summary>
        private string _packToBeActivatedShortName;

        /// <summary>
        /// Guid of the targeted pack. SendTrialRequest also uses it, transformed, as the registry
        /// value name that marks a trial as already used.
        /// </summary>
        private string _packToBeActivatedGuid;
        private bool _isAdvancedOptionsMode;

        /// <summary>
        /// Backing field for ActivationKey; the setter always stores the normalised form.
        /// </summary>
        private string _activationKey;
        public Dispatcher ParentDispatcher { get; set; }
        private List<string> _licKeysbeforeActication = new List<string>();
        private IAllAppsRepository _allAppsRepo;


        /// <summary>
        /// Starts false in the constructor. The property setter below raises no change
        /// notification.
        /// </summary>
        private bool _forLicenseManagementOnly;

        /// <summary>
        /// Stores the two injected services, creates the commands and subscribes to events. No
        /// license data is read until Load is called.
        /// </summary>
        public ActivationViewModel(IEventAggregator eventAggregator,
            IAllAppsRepository allAppsRepo)
        {
            this._eventAggregator = eventAggregator;
            this._allAppsRepo = allAppsRepo;
            _forLicenseManagementOnly = false;
            LoadCommands();
            LoadEvents();
        }

        /// <summary>
        /// Set by StartTrial. It chooses whether the FAQ link and label show, and its enum name is
        /// sent as the trial request's TrialType.
        /// </summary>
        public TrialType ProductTrialType { get; private set; }

        /// <summary>
        /// Recomputed on every read, so it follows ProductTrialType without a change notification
        /// of its own.
        /// </summary>
        public string FaqLink
        {
            get
            {
                return GetFaqLink();
            }
        }

        public string FaqLinkText
        {
            get
            {
                return GetFaqLinkText();
            }
        }

        /// <summary>
        /// Returns the fixed FAQ address only when the trial type is ClientServer, and an empty
        /// string otherwise, so the link can be hidden for other trial types. Any exception is
        /// logged and also yields an empty string.
        /// </summary>
        private string GetFaqLink()
        {
            try
            {
                if (this.ProductTrialType == TrialType.ClientServer)
                {
                    return "https://www.dock.example/blog/30-day-trial-faq";
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:a62a3aea-92ad-431e-9de2-03eb273af83d\nUnexpected error occurred", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same condition as GetFaqLink, but returns the translated label text. An exception from
        /// the translation lookup is swallowed and gives an empty label.
        /// </summary>
        private string GetFaqLinkText()
        {
            try
            {
                if (this.ProductTrialType == TrialType.ClientServer)
                {
                    return MuiHelper.TranslateText("labelSeeFaqForMorInfo", "See FAQ for more info");
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Load and SetCurrentTemplateInternal work on the _nlm field or the getter, so only
        /// assignments through this setter notify the view.
        /// </summary>
        public NLMViewModel Nlm
        {
            get { return _nlm; }
            set
            {
                _nlm = value;
                OnPropertyChanged("Nlm");
            }
        }

        public ClientInfoViewModel ClientInfoViewModel
        {
            get { return _clientInfoViewModel; }
            set
            {
                _clientInfoViewModel = value;
                OnPropertyChanged("ClientInfoViewModel");
            }
        }

        public LicenseListViewModel LicenseListModel
        {
            get
            {
                return _licenseListViewModel;
            }
            set
            {
                _licenseListViewModel = value;
                OnPropertyChanged("LicenseListModel");
            }
        }

        public ManualActivationViewModel ManualActivationModel
        {
            get { return _manualActivationModel; }
            set
            {
                _manualActivationModel = value;
                OnPropertyChanged("ManualActivationModel");
            }
        }


        public bool IsAdvancedOptionsMode
        {
            get { return _isAdvancedOptionsMode; }
            set
            {
                _isAdvancedOptionsMode = value;
                OnPropertyChanged("IsAdvancedOptionsMode");
            }
        }

        /// <summary>
        /// Plain flag with no PropertyChanged call, so a binding does not see changes made after
        /// the first read.
        /// </summary>
        public bool ForLicenseManagementOnly
        {
            get { return _forLicenseManagementOnly; }
            set
            {
                _forLicenseManagementOnly = value;                
            }
        }

        /// <summary>
        /// Whatever is assigned here is what the view displays. Assigning this returns to the main
        /// activation or management layout.
        /// </summary>
        public IViewModel CurrentContentTemplate
        {
            get { return _currentContentTemplate; }
            set
            {
                _currentContentTemplate = value;
                OnPropertyChanged("CurrentContentTemplate");
            }
        }

        /// <summary>
        /// Normalises pasted keys. Null becomes an empty string, and the em dash, en dash, Unicode
        /// hyphen and macron are each replaced by an ASCII hyphen. Each replacement swaps one
        /// character for one, so the length check against ActivationKeyRequiredLength still sees
        /// the original length. Example: "AB—CD" is stored as "AB-CD".
        /// </summary>
        public string ActivationKey
        {
            get
            {
                return _activationKey;
            }
            set
            {
                _activationKey = value;
                try
                {
                    // Turning null into an empty string keeps the Replace calls below from
                    // throwing on a cleared field.
                    if (string.IsNullOrEmpty(_activationKey))
                    {
                        _activationKey = string.Empty;
                    }


                    _activationKey = _activationKey.Replace("—", "-");
                    _activationKey = _activationKey.Replace("–", "-");
                    _activationKey = _activationKey.Replace("‐", "-");
                    _activationKey = _activationKey.Replace("¯", "-");
                }
                catch
                {
                }

                // Raised after normalising, so the text box shows the cleaned key and the
                // validation indexer re-runs on it.
                OnPropertyChanged("ActivationKey");
            }
        }

        /// <summary>
        /// Exact length CanActivate and the validation indexer require. Any other length blocks
        /// activation before the well-formedness check is reached.
        /// </summary>
        public int ActivationKeyRequiredLength
        {
            get { return 29; }
        }

        /// <summary>
        /// Only SetActivationInProgress assigns this, and no change notification is raised for it.
        /// </summary>
        public bool IsActivationInProgress { get; private set; }

        /// <summary>
        /// Probes the server connection on every read, not a cached value. Load, CanActivate and
        /// CanAddLicenses each trigger a fresh check.
        /// </summary>
        public bool IsOffline
        {
            get { return !InternetConnectionService.ServerConnectionAvailable(); }
        }

        public bool IsTrialMode
        {
            get { return _isTrialMode; }
            set
            {
                _isTrialMode = value;
                OnPropertyChanged("IsTrialMode");
            }
        }

        public bool IsLicenseManagementMode
        {
            get { return _isLicenseManagement; }
            set
            {
                _isLicenseManagement = value;
                OnPropertyChanged("IsLicenseManagementMode");
            }
        }

        public bool TrialConfirmationVisible
        {
            get { return _trialConfirmationVisible; }
            set
            {
                _trialConfirmationVisible = value;
                OnPropertyChanged("TrialConfirmationVisible");
            }
        }

        public bool IsFreeToolRegistration
        {
            get { return _isFreeToolRegistration; }
            set
            {
                _isFreeToolRegistration = value;
                OnPropertyChanged("IsFreeToolRegistration");
            }
        }

        public bool IsNlmMode
        {
            get { return _isNetworkManagementMode; }
            set
            {
                _isNetworkManagementMode = value;
                OnPropertyChanged("IsNlmMode");
            }
        }

        public AdvancedOptionsViewModel AdvancedOptionsVm
        {
            get { return _advancedOptionsVm; }
            set
            {
                _advancedOptionsVm = value;
                OnPropertyChanged("AdvancedOptionsVm");
            }
        }

        #region commands

        public RelayCommandWithRS ActivateCommand { get; private set; }
        public RelayCommandWithRS GetTrialCodeCommand { get; private set; }
        public System.Windows.Input.ICommand CancelActivationCommand { get; private set; }

        public System.Windows.Input.ICommand CancelTrialCommand { get; private set; }
        public System.Windows.Input.ICommand CancelFreeToolRegistrationCommand { get; private set; }

        public RelayCommandWithRS RegisterFreeToolCommand { get; private set; }

        public System.Windows.Input.ICommand CloseLicenseManagerCommand { get; private set; }
        public System.Windows.Input.ICommand AddLicensesCommand { get; private set; }
        public System.Windows.Input.ICommand ManageNetworkLicensesCommand { get; private set; }
        public System.Windows.Input.ICommand ReleaseLicensesCommand { get; private set; }
        public System.Windows.Input.ICommand ShowAdvancedOptionsCommand { get; private set; }

        /// <summary>
        /// The RelayCommandWithRS instances carry can-execute predicates that gate their buttons.
        /// The plain RelayCommand ones are always enabled. AddLicensesCommand runs Refresh, which
        /// resets the view to empty key entry.
        /// </summary>
        private void LoadCommands()
        {
            ActivateCommand = new RelayCommandWithRS(StartActivation, CanActivate);
            GetTrialCodeCommand = new RelayCommandWithRS(GetTrialCode, CanGetTrialCode);
            CancelActivationCommand = new RelayCommand(CancelActivation);
            CancelTrialCommand = new RelayCommand(LeaveTrialMode);
            CancelFreeToolRegistrationCommand = new RelayCommand(CloseFreeToolRegistrationForm);
            RegisterFreeToolCommand = new RelayCommandWithRS(CompleteFreeToolRegistration, CanCompleteFreeToolRegistration);
            CloseLicenseManagerCommand = new RelayCommand(CloseLicenseManager);
            AddLicensesCommand = new RelayCommandWithRS(Refresh, CanAddLicenses);
            ManageNetworkLicensesCommand = new RelayCommand(OpenNetworkLicenseManager);
            ReleaseLicensesCommand = new RelayCommand(ReleaseLicenses);
            ShowAdvancedOptionsCommand = new RelayCommand(ShowAdvancedOptions);
        }

        /// <summary>
        /// Runs the distributor feature-set call, tells listeners to reload free tools, leaves
        /// management mode, clears the list selection and goes back to the previous view. If any
        /// step throws, the rest are skipped and the error is only logged.
        /// </summary>
        private void ReleaseLicenses(object obj)
        {
            try
            {
                LoggerInternal.WriteLine("Releasing network licenses");
                SpDistributorDecorator.GetFeatureSets();
                _eventAggregator.GetEvent<FreeToolLoadEvent>().Publish();
                IsLicenseManagementMode = false;
                _licenseListViewModel.DisableSelection(null);
                LoggerInternal.WriteLine("Releasing network licenses completed. Returning to previous view");
                _eventAggregator.GetEvent<LoadPreviousViewModelEvent>().Publish();
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:83e3b40fd37d4c36aff743b53581b110\nUnexpected error occurred",
                    ex);
            }
        }

        #endregion

        /// <summary>
        /// ContinueActivationEvent carries no payload, so it is bound to the parameterless
        /// StartActivation overload. The others pass their event args to the handlers.
        /// </summary>
        private void LoadEvents()
        {
            _eventAggregator.GetEvent<OpenActivationViewEvent>().Subscribe(SetCurrentTemplate);
            _eventAggregator.GetEvent<ContinueActivationEvent>().Subscribe(StartActivation);
            _eventAggregator.GetEvent<OpenLicenseManagerEvent>().Subscribe(ManageLicenses);

            _eventAggregator.GetEvent<BorrowLicenseEvent>().Subscribe(BorrowLicense);
        }

        /// <summary>
        /// Initialises everything the rest of the class depends on. Store verification is in its
        /// own try block, so a failure there does not stop licenses from loading.
        /// </summary>
        public void Load()
        {
            try
            {
                SpAgentDecorator.VerifyStoresInitialized();
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:477413f08c5441c99147a5ec653c4784\nUnexpected error occurred", ex);
            }
            try
            {
                // Licenses are read before the child view models are built, so the license list
                // and network list load from an already populated repository.
                _activatedAppsRepository = new ActivatedAppsRepository(this._eventAggregator);
                _activatedAppsRepository.ReadLicenses();
                LoggerInternal.WriteLine("InfoId:da5e4c94-a5e9-447f-9517-562b48785a44\nCall ReadLicenses()\nFromActivationViewModel - Load");

                // Must exist before StartActivation, CompleteFreeToolRegistration or
                // RemoveLicenseAsync run, since they use it without creating it.
                _clientInfoProvider = ClientInfoProvider.ConstructRepository();

                _nlm = new NLMViewModel(_eventAggregator, _activatedAppsRepository, _allAppsRepo);
                _licenseListViewModel = new LicenseListViewModel(_eventAggregator, _activatedAppsRepository, _allAppsRepo);
                _licenseListViewModel.LoadAllActiveLicenses();
                _nlm.LoadNetworkLicenseList();

                // A manual activation model is created only when the server cannot be reached,
                // seeded with whatever key is currently typed.
                if (IsOffline)
                {
                    ManualActivationModel = new ManualActivationViewModel(_activatedAppsRepository, ActivationKey);
                }
                CurrentContentTemplate = this;
                LoggerInternal.WriteLine("MessageId:b27badde13a9488fab1db2ba73bb0608\nActivation view model loaded");
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:63164806aa764160953d2f4182a4bfc7\nUnexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Refreshes activation flags for every app of a product. A Standalone product's own
        /// features are updated directly. A Suite walks each contained product and updates its
        /// features, then its list entry. Other product types are left untouched. Errors are
        /// logged.
        /// </summary>
        public void SetAppActivationStatus(ProductModel product)
        {
            try
            {
                if (product.Type == ProductType.Standalone)
                {
                    foreach (var app in product.Features) 
                    {
                        _activatedAppsRepository.LoadAppActivationStatus(app);
                        // The Standalone path tolerates a missing network view model and creates
                        // the license list if needed, so it can run before Load finishes.
                        _nlm?.SetAppNetworkActivationStatus(app);
                    }

                    if (_licenseListViewModel == null)
                    {
                        _licenseListViewModel = new LicenseListViewModel(_eventAggregator, _activatedAppsRepository, _allAppsRepo);
                    }
                    _licenseListViewModel?.UpdateProductActivationStatus(product);
                    _nlm?.UpdateProductNetworkActivationStatus(product);
                }
                else if (product.Type == ProductType.Suite)
                {
                    // Unlike the Standalone branch, this path uses _nlm and _licenseListViewModel
                    // without null checks, so it needs Load to have completed.
                    foreach (ProductModel productInSuite in product.Products)
                    {
                        foreach (var app in productInSuite.Features)
                        {
                            _activatedAppsRepository.LoadAppActivationStatus(app);
                            _nlm.SetAppNetworkActivationStatus(app);
                        }
                        _licenseListViewModel.UpdateProductActivationStatus(productInSuite);
                        _nlm.UpdateProductNetworkActivationStatus(productInSuite);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:b72a32e2d6db43d79e4ee644aef1bf26\nUnexpected error occurred", e);
            }
        }

        /// <summary>
        /// Returns to a clean key-entry state: empty key, every mode flag off, pack name and guid
        /// cleared, list selection removed. The pack short name is not reset. _licenseListViewModel
        /// must already exist.
        /// </summary>
        public void Refresh(object obj)
        {
            CurrentContentTemplate = this;
            ActivationKey = string.Empty;
            TrialConfirmationVisible = false;
            IsTrialMode = false;
            IsFreeToolRegistration = false;
            IsLicenseManagementMode = false;
            IsNlmMode = false;
            _packToBeActivatedName = "";
            _packToBeActivatedGuid = "";
            _licenseListViewModel.DisableSelection(null);
        }

        /// <summary>
        /// Before Load has created the repository this returns a new empty list instead of null.
        /// </summary>
        public List<ILicenseItem> GetAllActiveLicenses()
        {
            return this._activatedAppsRepository?.Licenses ?? new List<ILicenseItem>();
        }

        #region activation methods

        /// <summary>
        /// Runs the same dash normalisation on a local copy and hands it to
        /// SpAgentDecorator.IsWellFormedKey. Null or whitespace keys are passed through unchanged.
        /// </summary>
        private bool IsActivationKeyWellFormed()
        {
            string licKeyToCheck = ActivationKey;
            try
            {
                if (!string.IsNullOrWhiteSpace(licKeyToCheck))
                {
                    licKeyToCheck = licKeyToCheck.Replace("—", "-");
                    licKeyToCheck = licKeyToCheck.Replace("–", "-");
                    licKeyToCheck = licKeyToCheck.Replace("‐", "-");
                    licKeyToCheck = licKeyToCheck.Replace("¯", "-");
                }
            }
            catch
            {
            }

            return SpAgentDecorator.IsWellFormedKey(licKeyToCheck);
        }

        /// <summary>
        /// Overload with no argument so it can subscribe directly to ContinueActivationEvent.
        /// </summary>
        private void StartActivation()
        {
            StartActivation(null);
        }

        /// <summary>
        /// If no client info has been stored yet, the client-info form is shown first and nothing
        /// is activated. Otherwise it makes sure the repository exists and publishes
        /// StartActivationEvent instead of activating here.
        /// </summary>
        private void StartActivation(object obj)
        {
            LoggerInternal.WriteLine("ACTIVATION: Activation started.");

            // Dereferences _clientInfoProvider, so this path requires Load or StartTrial to have
            // created it.
            if (_clientInfoProvider.Load().ClientInfo == null)
            {
                ClientInfoViewModel = new ClientInfoViewModel(_eventAggregator, _clientInfoProvider);
                CurrentContentTemplate = ClientInfoViewModel;
            }
            else
            {
                if (_activatedAppsRepository == null)
                {
                    _activatedAppsRepository = new ActivatedAppsRepository(_eventAggregator);
                }
                _eventAggregator.GetEvent<StartActivationEvent>().Publish();
            }
        }

        public string LastActivationResultMessage { get; private set; }
        public Exception LastActivationResultException { get; private set; }
        public bool LastActivationSucceeded { get; private set; }

        /// <summary>
        /// Activates the typed key, then repairs collateral loss. It snapshots the licenses,
        /// activates, re-reads, and re-activates with its own key any earlier license whose key is
        /// no longer listed. It then reloads the license list, looks up the new license's features
        /// and sends client info with them. The returned list is empty on failure or when the
        /// license has no features.
        /// </summary>
        public async Task<List<string>> ActivateAppsAsync()
        {
            List<string> activatedFeatures = new List<string>();
            LoggerInternal.WriteLine("Activating apps");

            // Creates and reads the repository if Load never ran, so the before-activation
            // snapshot below is not empty by accident.
            if (_activatedAppsRepository == null)
            {
                _activatedAppsRepository = new ActivatedAppsRepository(_eventAggregator);
                _activatedAppsRepository.ReadLicenses();
            }

            List<ILicenseItem> licBeforeActivation = _activatedAppsRepository.AllLicenses ;
            ActivationByKeyResult activationResult =  await this.ActivateAppsAsync(ActivationKey);
            if (activationResult.State == Services.ActivationResult.Failed)
            {
                // A failure whose text matches this fixed server message, ignoring case, is
                // replaced by a translated product-mismatch message. Any other failure text is
                // shown as returned.
                string errorMessage = activationResult.Message.ToLower() == "The License associated with the provided Activation Key is not for the expected product.".ToLower() ?
                        MuiHelper.TranslateText("messageCodeNotForExpectedVersion", "The code that you trying to activate is not for the expected Revit version.."):
                        activationResult.Message;

                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs
                {
                    Message = errorMessage
                });
            }
            else
            {
                // The key is saved before the field is cleared, because the license lookup and
                // SendClientInfo below still need it.
                string key = ActivationKey;
                ActivationKey = string.Empty;
                _activatedAppsRepository.ReadLicenses();
                List<ILicenseItem> licMissedAfterActivation = new List<ILicenseItem> { };
                foreach (var lic in licBeforeActivation)
                {
                    // A license is treated as lost when no current license has the same
                    // ActivationKey. Example: keys A and B before activating C, and only B and C
                    // afterwards, so A is re-activated with its own key and the result is logged.
                    if (_activatedAppsRepository.AllLicenses.Any(x => x.ActivationKey == lic.ActivationKey) != true)
                    {
                        licMissedAfterActivation.Add(lic);
                        LoggerInternal.WriteLine(
                                $"InfoId:4f76a297-a1a0-477c-abbb-489211e417e1\nduring activation {lic.LicenseLifeCycle} key has been deactivated");

                        if ((await this.ActivateAppsAsync(lic.ActivationKey)).State == Services.ActivationResult.Succeed)
                        {
                            LoggerInternal.WriteLine(
                                $"InfoId:0186a194-d0d2-47b0-8994-1516a392fe6d\n{lic.LicenseLifeCycle} key has been reactivated successfully");
                        }
                        else
                        {
                            LoggerInternal.WriteLine(
                                $"InfoId:791ea1bf-47b2-49fb-950e-8c68933841f7\n {lic.LicenseLifeCycle} key reactivation failed");
                        }
                    }
                }

                // Licenses are read again only when a re-activation was attempted, so the list
                // includes keys that came back.
                if (licMissedAfterActivation.Any())
                {
                    _activatedAppsRepository.ReadLicenses();
                }
                LoggerInternal.WriteLine("InfoId:fbd463dd-e928-4b8f-852d-17fec9a636fc\nCall ReadLicenses()\nFromActivationViewModel - ActivateAppsAsync()");
                if (_licenseListViewModel == null)
                {
                    _licenseListViewModel = new LicenseListViewModel(_eventAggregator, _activatedAppsRepository, _allAppsRepo);
                }
                _licenseListViewModel.LoadAllActiveLicenses();

                ILicenseItem actLicenseModel = _activatedAppsRepository.GetLicenceByActivationKey(key);
                // A license that is found but has zero features still reports an error and still
                // sends client info. A missing license or null features skips sending and returns
                // an empty list.
                if (actLicenseModel?.Features != null)
                {
                    activatedFeatures = actLicenseModel.Features.ToList();
                    if (activatedFeatures.Count == 0)
                    {
                        LoggerInternal.WriteLine("ErrId:5a4066297e97445a84b014f15aa660fd\nUnexpected error occurred");
                        _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs
                        {
                            Message = string.Format(
                                MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred: {0}"),
                                MuiHelper.TranslateText("messageActivationKeyEmpty", "Activation key does not contain any features"))
                        });
                    }

                    ClientInfoViewModel = new ClientInfoViewModel(_eventAggregator, _clientInfoProvider);
                    var webService = new WebRequestService();
                    // A new ClientInfoViewModel is built from the provider so the stored client
                    // info, not the form state, goes out with the key and features.
                    webService.SendClientInfo(ClientInfoViewModel.ClientInfo, key, actLicenseModel, activatedFeatures);
                }
                else
                {
                    _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs
                    {
                        Message = MuiHelper.TranslateText("messageActivationKeyEmpty", "Activation key does not contain any features")
                    });
                }
            }

            return activatedFeatures;
        }

        /// <summary>
        /// Checks run from cheap to costly and log the first failing reason: in-progress flag,
        /// empty key, exact length, well-formed format, then the connection probe. The network is
        /// probed only for a key that already passed the local checks.
        /// </summary>
        private bool CanActivate(object obj)
        {
            if (IsActivationInProgress)
            {
                LoggerInternal.WriteLine("LogId:9b7ba9d7-9e82-4973-8d4f-77287407cc26\nCanActivate - activation already running");
                return false;
            }

            if (string.IsNullOrEmpty(ActivationKey))
            {
                LoggerInternal.WriteLine("LogId:6ad20dad-9f2b-4b58-be84-6e65eb0bfcaf\nCanActivate check for key - empty key");
                return false;
            }

            if (ActivationKey.Length != ActivationKeyRequiredLength)
            {
                LoggerInternal.WriteLine("LogId:6d4ff15e-f017-4e88-b561-693f01b6e713\nKey length does not meet criteria");
                return false;
            }

            if (!IsActivationKeyWellFormed())
            {
                LoggerInternal.WriteLine("LogId:189686e8-80cd-4125-a7e0-6387271373e6\nActivation key is not well formed");
                return false;
            }

            if (IsOffline)
            {
                LoggerInternal.WriteLine("CanActivate - internet connection unavailable. State offline");
                return false;
            }

            return true;
        }

        private void SetActivationInProgress(bool isInProgress)
        {
            IsActivationInProgress = isInProgress;
        }
        #endregion

        #region Deactivation methods

        /// <summary>
        /// Deactivates each selected license one after another, blocking on RemoveLicenseAsync
        /// through Task.Run(...).Result, and collects features only from licenses that were
        /// actually released. The list is reloaded afterwards. If any step throws, an empty list is
        /// returned even when earlier licenses were already deactivated.
        /// </summary>
        public List<string> Deactivate()
        {
            try
            {
                List<string> deactivatedFeatures = new List<string>();

                foreach (var license in _licenseListViewModel.SelectedLicenses)
                {
                    if (Task.Run(async () =>
                   {
                       return await RemoveLicenseAsync(license.LicenseKey);
                   }
                    ).Result)
                    {
                        deactivatedFeatures.AddRange(license.Features);
                    }
                }
                _licenseListViewModel.LoadAllActiveLicenses();
                return deactivatedFeatures;
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:aee843ea2b8248b8854b61e2d10249a7\nUnexpected error occurred", e);
            }

            return new List<string>();
        }


        /// <summary>
        /// Returns false for a key the repository does not know. The local key file and in-memory
        /// entry are removed only after DeactivationService confirms the server-side release, so a
        /// failed call leaves the license installed. Exceptions are logged and also give false.
        /// </summary>
        public async Task<bool> RemoveLicenseAsync(string licenseKey)
        {
            try
            {
                DeactivationService deactService = new DeactivationService();
                ILicenseItem licenseModel = _activatedAppsRepository.GetLicenceByActivationKey(licenseKey);
                if (licenseModel != null)
                {
                    if (await deactService.DeactivateLicenseAsync(licenseModel, new LicenseMapper(_clientInfoProvider)))
                    {
                        SpAgentDecorator.DeleteLicenseKey(licenseKey);
                        _activatedAppsRepository.Licenses.Remove(licenseModel);
                        LoggerInternal.WriteLine("InfoId:836d276d-47ed-4c78-8f07-793cca3384e8\nKey(s) removed from sp lic folder");
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:0ed004ae0d63458e8a69052ddb439b4d\nUnexpected error occurred on License deactivation", e);
            }
            return false;
        }
        #endregion
              

        #region trial

        /// <summary>
        /// Refresh runs first because it wipes the pack name and guid. They are set afterwards,
        /// with trial mode on and a fresh client-info form. The provider is created here when Load
        /// has not run.
        /// </summary>
        public void StartTrial(string packForTrialName, string packForTrialGuid, TrialType trialType)
        {
            LoggerInternal.WriteLine("ACTIVATION: Start trial clicked.");
            Refresh(null);
            IsTrialMode = true;
            IsFreeToolRegistration = false;
            if (_clientInfoProvider == null)
            {                
                _clientInfoProvider = ClientInfoProvider.ConstructRepository();

            }
            ClientInfoViewModel = new ClientInfoViewModel(_eventAggregator, _clientInfoProvider);

            _packToBeActivatedName = packForTrialName;
            _packToBeActivatedGuid = packForTrialGuid;
            ProductTrialType = trialType;
        }

        /// <summary>
        /// Requests a trial code for the current pack and returns true only when the server reports
        /// success. If the installed-tools registry key already holds a non-empty value named after
        /// the transformed pack guid, the trial counts as used and a message box is shown. A manual
        /// request also publishes ActivationCancelledEvent, an automatic one does not. The network
        /// work runs on a thread-pool task.
        /// </summary>
        public async Task<bool> SendTrialRequest(bool isAutoactivation)
        {
            LoggerInternal.WriteLine("InfoId:836bd0c0-776b-44cc-8979-10c554875c48\nSending trial request");

            bool result = false;
            RegistryKey installedToolsRegistryKey = RegistryUtils.GetInstalledToolsRegistryKey();
            if (!string.IsNullOrEmpty(RegistryUtils.RetrieveRegisterValue(installedToolsRegistryKey, RegistryUtils.TransformGuidToHexBasedString(_packToBeActivatedGuid))))
            {
                if (isAutoactivation)
                {
                    LoggerInternal.WriteLine(
                        "InfoId:effc08bf-1623-435a-950d-dbee5082888c\nAutoactivation failed, because product commertial or trial version been used\n" +
                        "Product name: " + _packToBeActivatedName);
                    MessageBox.Show(MuiHelper.TranslateText("messageAlreadyUsedTrialOfProduct", "It appears that you have already used a trial version of this product. Please contact the support team."),
                    "IXSATO Dock");

                    return result;
                }
                LoggerInternal.WriteLine("InfoId:90b60594-427a-4c05-ac0a-8493436ac5d3\nAlready used a trial version of this product\n" +
                    "Product name: " + _packToBeActivatedName);
                this._eventAggregator.GetEvent<ActivationCancelledEvent>().Publish();

                MessageBox.Show(MuiHelper.TranslateText("messageAlreadyUsedTrialOfProduct", "It appears that you have already used a trial version of this product. Please contact the support team."),
                    "IXSATO Dock");
                return result;
            }


            // The task body sets ActivationKey and TrialConfirmationVisible, so those change
            // notifications are raised from a background thread.
            await Task.Run(async () =>
            {
                try
                {

                    // When the form has errors, the stored client info is copied back into the
                    // form. Otherwise the form's data is saved. The error check is repeated
                    // afterwards to decide whether to send anything.
                    var curentClientInfo = _clientInfoProvider.Load();
                    ClientInfoViewModel.AdjustKeyValuePairsValues();
                    if (ClientInfoViewModel.HasErrorsLocal())
                    {
                        ClientInfoViewModel.ClientInfo = curentClientInfo.ClientInfo;
                    }
                    else
                    {
                        curentClientInfo.ClientInfo = ClientInfoViewModel.ClientInfo;
                        _clientInfoProvider.Save(curentClientInfo);
                    }

                    if (!ClientInfoViewModel.HasErrorsLocal())
                    {
                        LoggerInternal.WriteLine("ACTIVATION: Filling client info.");
                        LicenseRequestModel request = new LicenseRequestModel();
                        request.ClientData = ClientInfoViewModel.ClientInfo;
                        request.IsAppStore = isAutoactivation;
                        try
                        {
                            // A failure reading the machine name is ignored, so the request still
                            // goes out without ComputerID.
                            request.ClientData.ComputerID = Environment.MachineName;
                        }
                        catch
                        {
                        }

                        // With no pack name set, the request is sent with client data only: no
                        // features, code, language or group.
                        if (!string.IsNullOrEmpty(this._packToBeActivatedName))
                        {
                            ProductModel product = _allAppsRepo.GetProductByName(_packToBeActivatedGuid, _packToBeActivatedName, _packToBeActivatedShortName);
                            // Trial features exclude Commercial apps, and ForLicensedUsers apps
                            // except the one matching Constants.AppGuid.BimaxonIcs. Example:
                            // features X (trial), Y (Commercial), Z (ForLicensedUsers) leave only
                            // X.
                            IEnumerable<AppModel> appsAvailableForTrial =
                                product.Features.Where(
                                    f => f.AppCommerceType != AppCommercialType.Commercial && (f.AppCommerceType != AppCommercialType.ForLicensedUsers || (f.Guid == Constants.AppGuid.BimaxonIcs)));

                            // For an automatic request with nothing eligible, Commercial apps are
                            // allowed back in. ForLicensedUsers apps stay excluded except the same
                            // guid.
                            if (!appsAvailableForTrial.Any() && isAutoactivation)
                            {
                                appsAvailableForTrial =
                                product.Features.Where(
                                    f =>  f.AppCommerceType != AppCommercialType.ForLicensedUsers || (f.Guid == Constants.AppGuid.BimaxonIcs));
                            }

                            IEnumerable<string> appsNames = appsAvailableForTrial
                            .Select(a => a.AppShortName);

                            request.RequestedFeatures.AddRange(appsNames);
                            request.TrialType = ProductTrialType.ToString();
                            request.Code = product.Code;
                            try
                            {
                                request.DockLanguage = Ac.Mui.Localization.Language;
                            }
                            catch
                            {
                            }

                            request.GroupName = _packToBeActivatedName;
                            request.RequestedFeaturesProductGuid = _packToBeActivatedGuid;


                        }

                        string trialUrl = Themes.AppStoreSourceConstants.GetTrialsUrl();
                        WebRequestService webService = new WebRequestService();
                        HttpRequestServiceProvider webProvider = new HttpRequestServiceProvider();
                        LoggerInternal.WriteLine("ACTIVATION: Sending client info.");

                        Task<HttpResponseMessage> postTask = webProvider.SendClientInfoAndGetResponse(request, trialUrl);

                        using (HttpResponseMessage response = await postTask)
                        {
                            if (response != null)
                            {
                                bool isSuccess = false;
                                string key = string.Empty;
                                try
                                {
                                    // The body is read as a string and then parsed with
                                    // DataContractJsonSerializer over its UTF-16 bytes. Only
                                    // success == 1 and the code field drive the outcome.
                                    string respond =  await response.Content.ReadAsStringAsync();
                                    LicenseResponceModel acKey = JsonConvert.DeserializeObject<LicenseResponceModel>(respond);


                                    using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(respond)))
                                    {
                                        LicenseResponceModel result1 =
                                            (LicenseResponceModel)new DataContractJsonSerializer(typeof(LicenseResponceModel))
                                                .ReadObject(ms);
                                        isSuccess = result1.success == 1;
                                        key = result1.code;
                                        // A returned code is decrypted into ActivationKey. An
                                        // automatic request with no code leaves the task early
                                        // with result still false and no error event. A manual
                                        // request with no code clears the key.
                                        if (!string.IsNullOrEmpty(key))
                                        {
                                            ActivationKey = EncryptionDecryptionProvider.DecryptString(key);
                                            LoggerInternal.WriteLine("InfoId:d6b7be14-c016-4743-81e5-50a56d9d0b5b\nActivation key provided");
                                        }
                                        else if (isAutoactivation)
                                        {
                                            LoggerInternal.WriteLine("ErrId:def8e9bd-c541-4542-901d-e863a625644e\nCannot read AutoActivation key");
                                            return;
                                        }
                                        else
                                        {
                                            ActivationKey = string.Empty;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LoggerInternal.WriteLine("ACTIVATION: Trial response could not be read.", ex);
                                    isSuccess = false;
                                }

                                // On success, the guid matching Constants.AppGuid.BimaxonIcs
                                // triggers a download-and-install event. Every other pack shows
                                // the trial confirmation and publishes a successful
                                // TrialCompleteEvent. Both cases return true.
                                if (isSuccess)
                                {
                                    if (_packToBeActivatedGuid == Constants.AppGuid.BimaxonIcs)
                                    {
                                        _eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(
                                            new DownloadAndInstallSingleProductEventArgs
                                            {
                                                ProductGuid = Constants.AppGuid.BimaxonIcs
                                            });
                                    }
                                    else
                                    {

                                        TrialConfirmationVisible = true;
                                        _eventAggregator.GetEvent<TrialCompleteEvent>().Publish(new TrialCompleteEventArgs
                                        {
                                            CompletionStatus = TrialCompletionStatus.Success
                                        });
                                    }
                                    result = true;

                                }
                                else
                                {
                                    // WebResponseReader is asked for a message with an empty
                                    // input. Non-empty text is embedded in the error, otherwise a
                                    // generic trial error is published.
                                    string internetAvailabilityError = new WebResponseReader().ReadResponseMessage(string.Empty);
                                    if (!string.IsNullOrWhiteSpace(internetAvailabilityError))
                                    {
                                        _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs
                                        {
                                            Message = string.Format(MuiHelper.TranslateText("messageErrorOccuredDuringTrialRequestWithParams", "Error occurred while getting free trial:\n{0}\nPlease contact support."), internetAvailabilityError)
                                        });
                                    }
                                    else
                                    {
                                        _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs
                                        {
                                            Message = string.Format(MuiHelper.TranslateText("messageErrorOccuredDuringTrialRequest", "Error occurred while getting free trial code. Please contact support."))
                                        });
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Validation errors in the client-info form mean no request is sent and
                        // the result is false.
                        result = false;
                    }
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine("ErrId:66885fc62b044550be198bd17a9b81c9\nUnexpected error occurred", ex);
                    result = false;
                }
            }
                );

            // Only a successful automatic request writes the "1" registry marker here, which makes
            // the next call for this guid stop at the already-used check.
            if (isAutoactivation && result)
            {
                RegistryUtils.CreateUpdateValueKey(
                    installedToolsRegistryKey,
                    RegistryUtils.TransformGuidToHexBasedString(_packToBeActivatedGuid), "1");
            }

            return result;
        }

        /// <summary>
        /// Publishes the current pack name and guid as StartTrialActivationEvent rather than
        /// sending the request directly.
        /// </summary>
        private void GetTrialCode(object obj)
        {
            LoggerInternal.WriteLine("InfoId:4bdb5298-18e5-4755-943f-3a745ba0d4c6\nACTIVATION: Get trial code clicked.");
            _eventAggregator.GetEvent<StartTrialActivationEvent>()
                .Publish(new StartTrialActivationEventArgs { ProductName = _packToBeActivatedName, ProductGuid = _packToBeActivatedGuid });
        }

        /// <summary>
        /// Tells listeners the trial was cancelled before leaving trial mode.
        /// </summary>
        private void LeaveTrialMode(object obj)
        {
            _eventAggregator.GetEvent<TrialCompleteEvent>().Publish(new TrialCompleteEventArgs
            {
                CompletionStatus = TrialCompletionStatus.Cancelled
            });
            IsTrialMode = false;
        }

        /// <summary>
        /// Enabled only with a form holding client info and no local validation errors. It also
        /// probes the server connection on each re-evaluation.
        /// </summary>
        private bool CanGetTrialCode(object obj)
        {
            return ClientInfoViewModel != null && ClientInfoViewModel.ClientInfo != null &&
                   !ClientInfoViewModel.HasErrorsLocal() && InternetConnectionService.ServerConnectionAvailable();
        }
        #endregion

        #region IDataErrorInfo


        /// <summary>
        /// Always null, so only per-field errors from the indexer are reported.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Only ActivationKey is validated. An empty key gives no error, so a blank field is not
        /// flagged. Length is checked before format, so a 28-character key shows only the length
        /// message and never reaches IsActivationKeyWellFormed.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "ActivationKey")
                {
                    if (string.IsNullOrEmpty(ActivationKey))
                    {
                        result = null;
                    }
                    else if (ActivationKey.Length != ActivationKeyRequiredLength)
                    {
                        result = string.Format(MuiHelper.TranslateText("messageActivationKeyLengthRequirement", "Activation key should be exactly {0} characters long"), ActivationKeyRequiredLength);
                    }
                    else if (!IsActivationKeyWellFormed())
                    {
                        result = MuiHelper.TranslateText("messageActivationKeyWrongFormat", "Activation key is not in the correct format");
                    }
                }

                return result;
            }
        }

        #endregion

        /// <summary>
        /// Last pack name set by a trial or free-tool flow, empty after Refresh.
        /// </summary>
        public string LastPackToBeActivatedName
        {

            get
            {
                return _packToBeActivatedName;
            }
        }

        public string LastPackToBeActivatedGuid
        {
            get
            {
                return _packToBeActivatedGuid;
            }
        }

        #region free tool registration

        /// <summary>
        /// Refresh first, then the free-tool flag and all three pack identifiers from the event
        /// args, then a fresh client-info form. _clientInfoProvider is used as is, so Load must
        /// have created it.
        /// </summary>
        public void StartFreeToolRegistration(StartFreeToolActivationEventArgs args)
        {
            Refresh(null);
            IsFreeToolRegistration = true;
            _packToBeActivatedName = args.PackName;
            _packToBeActivatedGuid = args.PackGuid;
            _packToBeActivatedShortName = args.PackShortName;

            ClientInfoViewModel = new ClientInfoViewModel(_eventAggregator, _clientInfoProvider);
        }

        /// <summary>
        /// Hides the form and lets listeners undo the registration flow.
        /// </summary>
        private void CloseFreeToolRegistrationForm(object obj)
        {
            IsFreeToolRegistration = false;
            _eventAggregator.GetEvent<FreeToolRegistrationCancelledEvent>().Publish();
        }

        /// <summary>
        /// Saves the form's client info before activating, so it is stored even if activation
        /// fails. A tool that is not yet installed gets a download-and-install event with its name
        /// and guid. An installed tool gets FreeToolActivationCompleteEvent. Exceptions from
        /// activation become a translated error event. The save and product lookup sit outside the
        /// try block.
        /// </summary>
        private void CompleteFreeToolRegistration(object obj)
        {          
            var clientInfoProvider = _clientInfoProvider.Load();
            clientInfoProvider.ClientInfo = ClientInfoViewModel.ClientInfo;
            _clientInfoProvider.Save(clientInfoProvider);

            FreeToolActivationController freeToolActivationController = new FreeToolActivationController();
            ProductModel freeTool = _allAppsRepo.GetProductByName(_packToBeActivatedGuid, _packToBeActivatedName, _packToBeActivatedShortName);
            try
            {
                freeToolActivationController.ExecuteFreeToolActivation(freeTool, _packToBeActivatedGuid, ClientInfoViewModel.ClientInfo);

                if (!freeTool.IsInstalled())
                {
                    _eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(
                        new DownloadAndInstallSingleProductEventArgs
                        {
                            ProductName = _packToBeActivatedName,
                            ProductGuid = _packToBeActivatedGuid
                        });
                }
                else
                {
                    _eventAggregator.GetEvent<FreeToolActivationCompleteEvent>().Publish(
                        new FreeToolActivationCompleteEventArgs
                        {
                            ActivatedFreeTool = freeTool
                        });
                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:43bd08971c204ea29673148fc9178e05\nUnexpected error occurred", e);
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs
                {
                    Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message)
                });
            }
        }

        /// <summary>
        /// Requires a valid email, an identical confirmation, a chosen country and an explicit
        /// newsletter answer. A null Newsletter keeps the button disabled.
        /// </summary>
        private bool CanCompleteFreeToolRegistration(object obj)
        {
            return ClientInfoViewModel != null &&
                   EmailValidationUtils.IsValidEmail(ClientInfoViewModel.Email) &&
                   ClientInfoViewModel.ConfirmedEmail == ClientInfoViewModel.Email &&
                   !string.IsNullOrEmpty(ClientInfoViewModel.CurrentCountry) &&
                   ClientInfoViewModel.Newsletter != null;
        }
        #endregion

        #region Main activation view activation methods
        /// <summary>
        /// Adding licenses needs the server, so the button is enabled only when a connection probe
        /// succeeds.
        /// </summary>
        private bool CanAddLicenses(object obj)
        {
            return !IsOffline;
        }

        /// <summary>
        /// A new advanced-options model is built on every open. The field is set directly, then
        /// read back through the property for the template.
        /// </summary>
        private void ShowAdvancedOptions(object obj)
        {
            _advancedOptionsVm = new AdvancedOptionsViewModel(_eventAggregator);
            IsAdvancedOptionsMode = true;
            CurrentContentTemplate = AdvancedOptionsVm;
        }
        /// <summary>
        /// Switches to network license mode, shows the window, reloads the network list and
        /// publishes StartNlmManagementEvent so other parts can react.
        /// </summary>
        private void OpenNetworkLicenseManager(object obj)
        {
            IsNlmMode = true;
            IsAdvancedOptionsMode = false;
            this.Nlm.ShowNlmWindow();
            this.Nlm.LoadNetworkLicenseList();
            this.CurrentContentTemplate = Nlm;

            _eventAggregator.GetEvent<StartNlmManagementEvent>().Publish();
        }

        /// <summary>
        /// Clears management mode and the list selection before returning to the previous view.
        /// </summary>
        private void CloseLicenseManager(object obj)
        {
            IsLicenseManagementMode = false;
            _licenseListViewModel.DisableSelection(null);
            _eventAggregator.GetEvent<LoadPreviousViewModelEvent>().Publish();
        }
        #endregion

        /// <summary>
        /// Publishes the cancellation, then drops back into the license management view.
        /// </summary>
        private void CancelActivation(object obj)
        {
            _eventAggregator.GetEvent<ActivationCancelledEvent>().Publish();
            ManageLicenses();
        }

        /// <summary>
        /// Each borrow request gets a new checkout view model built for the product in the event
        /// args.
        /// </summary>
        private void BorrowLicense(BorrowLicenseEventArgs obj)
        {
            ProductModel productToBorrow = obj.ProductToBorrow;

            AvailableCheckoutsViewModel availableCheckoutsVm = new AvailableCheckoutsViewModel(_eventAggregator, productToBorrow);
            CurrentContentTemplate = availableCheckoutsVm;
        }

        private void SetCurrentTemplate(OpenActivationViewEventArgs args)
        {
            Type typeOfViewModel = args.ViewModelType;
            SetCurrentTemplateInternal(typeOfViewModel);
        }

        /// <summary>
        /// The checks are independent ifs on the requested type. A null type, or a type not listed
        /// here, leaves the current template unchanged. The network branch reloads the list before
        /// showing its window.
        /// </summary>
        private void SetCurrentTemplateInternal(Type type)
        {
            if (type != null)
            {
                if (type == typeof(NLMViewModel))
                {
                    Nlm.LoadNetworkLicenseList();
                    Nlm.ShowNlmWindow();
                    CurrentContentTemplate = Nlm;
                }

                if (type == typeof(AvailableCheckoutsViewModel))
                {
                    CurrentContentTemplate = new AvailableCheckoutsViewModel(_eventAggregator, _allAppsRepo);
                }

                if (type == typeof(CurrentCheckoutViewModel))
                {
                    CurrentContentTemplate = new CurrentCheckoutViewModel(_eventAggregator);
                }

                if (type == typeof(ClientInfoViewModel))
                {
                    CurrentContentTemplate = new CurrentCheckoutViewModel(_eventAggregator);
                }

                if (type == typeof(ActivationViewModel))
                {
                    CurrentContentTemplate = this;
                }
            }
        }

        /// <summary>
        /// Reloads both license lists, switches to management mode with the other modes off, and
        /// shows this view. Both child view models must exist, so Load must have run.
        /// </summary>
        public void ManageLicenses()
        {
            _licenseListViewModel.LoadAllActiveLicenses();
            _nlm.LoadNetworkLicenseList();
            IsLicenseManagementMode = true;
            IsNlmMode = false;
            IsAdvancedOptionsMode = false;
            IsFreeToolRegistration = false;
            CurrentContentTemplate = this;
        }

        /// <summary>
        /// Returns a new list copied from the network view model's collection.
        /// </summary>
        public List<LicenseListItemModel> GetNetworkLicenses()
        {

            return _nlm.NetworkLicenses.ToList();
        }

        /// <summary>
        /// Resolves the products a key activates. The key is matched case-insensitively against
        /// stored standalone key info to find a product guid. Without a match the guid stays empty,
        /// and both branches call GetProductsFromLicKeyWithCompleteListOfFeatures with the given
        /// features and that guid.
        /// </summary>
        public List<ProductModel> GetProductsBeingActivated(string activationKey, List<string> features)
        {
            List<ProductModel> productsBeingActivated = null;
            _activatedAppsRepository.LoadStandaloneKeysProductInformation();

            string productGuidBeingActivated = string.Empty;
            var events = _activatedAppsRepository.LinensesInformation?.LicsKeysInfos;
            if (events!= null &&
                events.Any(x => x.Code.ToLower() == activationKey.ToLower()))
            {
                productGuidBeingActivated = _activatedAppsRepository.LinensesInformation.LicsKeysInfos.FirstOrDefault(x => x.Code.ToLower() == activationKey.ToLower()).Guid;

                List<string> featuresNotInProducts = new List<string>();
                // The check for license features outside any product has its own try block, so a
                // failure there is logged and the product lookup still runs.
                try
                {
                    ILicenseItem license = _activatedAppsRepository.Licenses.FirstOrDefault(x => x.ActivationKey == activationKey);
                    if (license != null)
                    {

                        featuresNotInProducts = license.Features.ToList()
                            .FindAll(f => _allAppsRepo.AllProducts.GetProductsByAppShortNames(license.Features, false)
                            .GetAppsByAppShortNames(license.Features).Any(a => a.AppShortNameInternal == f.ToLower()) != true);

                        if (featuresNotInProducts.Any())
                        {
                            var featuresInProductOnly = license.Features.Where(lfeature => featuresNotInProducts.All(notInProduct => notInProduct != lfeature));
                            var productsGuids = _allAppsRepo.AllProducts.Where(x=> featuresInProductOnly.Any(f=>f==x.AppShortName)).Select(p=>p.Guid).ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    featuresNotInProducts = new List<string>();
                    LoggerInternal.WriteLine("ErrId:dc4e548d-8772-4789-821f-1c61b766065a\nUnexpected error occurred\nLicense check FeaturesNotInProducts failed", ex);
                }

                productsBeingActivated = _allAppsRepo.AllProducts.GetProductsFromLicKeyWithCompleteListOfFeatures(features, null, productGuidBeingActivated);
            }
            else
                productsBeingActivated = _allAppsRepo.AllProducts.GetProductsFromLicKeyWithCompleteListOfFeatures(features, null, productGuidBeingActivated);

            return productsBeingActivated;
        }

        /// <summary>
        /// Wraps SpAgentDecorator.ActivateLicense so callers always get a result object instead of
        /// an exception. A faulted task becomes Failed with a message built from the flattened
        /// exception. Any other completion becomes Succeed with an empty message. An exception
        /// thrown when starting the call becomes Failed with the full exception text.
        /// </summary>
        public async Task<ActivationByKeyResult> ActivateAppsAsync(string activationKey)
        {
            try
            {
                return await SpAgentDecorator.ActivateLicense(activationKey).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                      return new ActivationByKeyResult(
                          Services.ActivationResult.Failed,
                          CollectActivationExceptionMessage(task.Exception.Flatten()));
                    }
                    return new ActivationByKeyResult(Services.ActivationResult.Succeed, string.Empty);
                });
            }
            catch (Exception e)
            {
                return new ActivationByKeyResult(Services.ActivationResult.Failed, e.ToString());
            }
        }

        /// <summary>
        /// Turns activation errors into display text. If all inner exceptions are
        /// ActivationKeyException, or all are ProductIdMismatchActivationServerException, or there
        /// is only one, the first message is used. Otherwise the full ToString is used. An
        /// aggregate with no inner exceptions passes both All checks, throws on index 0 and leaves
        /// the message empty.
        /// </summary>
        private string CollectActivationExceptionMessage(Exception activationException)
        {
            string message = string.Empty;
            try
            {
                if (activationException is AggregateException aggregateEx)
                {
                    if (aggregateEx.InnerExceptions.All(x => x is ActivationKeyException))
                    {
                        message = aggregateEx.InnerExceptions[0].Message;
                    }
                    else if (aggregateEx.InnerExceptions.All(x => x is ProductIdMismatchActivationServerException))
                    {
                        message = aggregateEx.InnerExceptions[0].Message;
                    }
                    else if (aggregateEx.InnerExceptions.Count == 1)
                    {
                        message = aggregateEx.InnerExceptions[0].Message;
                    }
                    else
                    {
                        message = activationException.ToString();
                    }
                }
                else if (activationException != null)
                {
                    message = activationException.ToString();
                }
            }
            catch (Exception)
            {
            }

            // Two known server texts, matched case-sensitively as substrings, are swapped for
            // shorter fixed messages. Any other text is returned unchanged.
            if (message.Contains("The license associated with the provided key is for a Distributor license, but the request was not sent from a Distributor runtime."))
            {
                message = "The license associated with the provided key is for a Network License Server (NLM).";
            }
            else if(message.Contains("The License associated with the provided key has Expired.")) 
            {
                message = "The License associated with the provided key has Expired.";
            }
            return message;
        }
    }
}
