/*
 * Backs a help-and-support screen that switches between a main page, a request form and a sent
 * confirmation through CurrentViewTemplate. It sends a support request built from stored client
 * details, the user's message, the chosen issue type and app, and the active licenses. Both
 * constructors load client info before creating commands, so the name, email, company and phone
 * wrappers, which read and write ClientInfo directly, always have an object to use. Validation
 * runs on two paths: the IDataErrorInfo indexer gives per-field messages and records each outcome
 * in a dictionary, while CanSendHelpRequest re-checks the same fields plus issue type, app and
 * server reachability to enable sending. Leaving the screen publishes OpenViewEvent on the event
 * aggregator.
 */
using Ac.Dock.AppRemover.Model;
using Ac.Licensing.Models;
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.WebServices;
using Valdanix.DrareVan.Style.ValidationUtils;
using Valdanix.DrareVan.Themes;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Linq;

using System.Net.Http;

using System.Windows.Input;
using System.Windows.Threading;

namespace Valdanix.DrareVan.UI.ViewModels
{
    public class HelpAndSupportViewModel : ViewModelBaseWithUIValidation, IViewModel, IDataErrorInfo
    {
        private IEventAggregator _eventAggregator;
        private ProductModel _currentProduct;
        private HelpSupportTemplate _currentTemplate;
        private IRepository<ClientInfoProvider> _clientInfoProvider;
        /// <summary>
        /// Holds the same list instance the caller passed in; AppList exposes it without copying.
        /// </summary>
        private List<string> _appList;
        private IEmailService _emailService;
        private string _userMessage;
        private string _selectedProblemApp;
        private string _selectedIssueType;
        /// <summary>
        /// Passed unchanged into SupportRequestModel when a request is sent.
        /// </summary>
        private List<ILicenseItem> _allActiveLicenses;
        /// <summary>
        /// When set, GoBack returns to this product's detail view instead of CurrentProduct's.
        /// </summary>
        private ProductModel _parentProduct;
        public Dispatcher ParentDispatcher { get; set; }
        public ICommand GoBackCommand { get; private set; }
        public ICommand BackToHelpMainCommand { get; private set; }

        public RelayCommandWithRS SendHelpRequestCommand { get; private set; }
        public ICommand ContactSupportCommand { get; private set; }
        public ICommand EmailUsSupportCommand { get; private set; }
        public ICommand OpenLinkCommand { get; private set; }

        /// <summary>
        /// Raises no change notification. It stays null when the first constructor is used, and
        /// GoBack uses that to choose the apps list as its back target.
        /// </summary>
        public ProductModel CurrentProduct
        {
            get { return _currentProduct; }
            set
            {
                _currentProduct = value;
            }
        }
        public ProductModel ParentProduct
        {
            get { return _parentProduct; }
            set
            {
                _parentProduct = value;
            }
        }

        /// <summary>
        /// Setting this switches which page the view shows; every navigation inside the screen goes
        /// through here.
        /// </summary>
        public HelpSupportTemplate CurrentViewTemplate
        {
            get { return _currentTemplate; }
            set { _currentTemplate = value; OnPropertyChanged(nameof(CurrentViewTemplate)); }

        }

        private ClientInfoModel _clientInfo;
        public ClientInfoModel ClientInfo
        {
            get { return _clientInfo; }
            set
            {
                _clientInfo = value;
                OnPropertyChanged(nameof(ClientInfo));
            }
        }

        public string UserMessage
        {
            get { return _userMessage; }
            set
            {
                _userMessage = value;
                OnPropertyChanged(nameof(UserMessage));
            }
        }
        /// <summary>
        /// These wrappers map onto ClientInfo fields whose names differ, such as Firstname and
        /// Surname. The indexer and binding use the wrapper names, not the model's.
        /// </summary>
        public string FirstName
        {
            get { return ClientInfo.Firstname; }
            set
            {
                ClientInfo.Firstname = value;
                OnPropertyChanged(nameof(FirstName));
            }
        }
        public string LastName
        {
            get { return ClientInfo.Surname; }
            set
            {
                ClientInfo.Surname = value;
                OnPropertyChanged(nameof(LastName));
            }
        }
        public string Email
        {
            get { return ClientInfo.Email; }
            set
            {
                ClientInfo.Email = value;
                OnPropertyChanged(nameof(Email));
            }
        }
        public string Company
        {
            get { return ClientInfo.Company; }
            set
            {
                ClientInfo.Company = value;
                OnPropertyChanged(nameof(Company));
            }
        }
        public string Phone
        {
            get { return ClientInfo.Phone; }
            set
            {
                ClientInfo.Phone = value;
                OnPropertyChanged(nameof(Phone));
            }
        }

        public List<string> AppList
        {
            get { return _appList; }
        }
        public string SelectedProblemApp
        {
            get { return _selectedProblemApp; }
            set
            {
                _selectedProblemApp = value;
                OnPropertyChanged(nameof(SelectedProblemApp));
            }
        }
        /// <summary>
        /// Every instance returns the same static list object, so its entries are the translated
        /// texts, and a selected entry is sent as that text.
        /// </summary>
        public List<string> IssueTypeList
        {
            get { return HelpSupportProblemDescription.ProblemDesriptions; }
        }
        public string SelectedIssueType
        {
            get { return _selectedIssueType; }
            set
            {
                _selectedIssueType = value;
                OnPropertyChanged(nameof(SelectedIssueType));
            }
        }

        public string SupportEmailText { get; set; }

        /// <summary>
        /// Maps a property name to whether the indexer's last check for it produced a message;
        /// HasErrorsLocal reads it.
        /// </summary>
        private Dictionary<string, bool> errors = new Dictionary<string, bool>();

        /// <summary>
        /// Used when help is opened without a product: CurrentProduct stays null and no problem app
        /// is preselected.
        /// </summary>
        public HelpAndSupportViewModel(IEventAggregator eventAggregator, List<string> productList, List<ILicenseItem> activeLicenses, IEmailService emailService)
        {
            SupportEmailText =  AppStoreSourceConstants.GetContactUsEmail();
            _eventAggregator = eventAggregator;
            _allActiveLicenses = activeLicenses;
            _appList = productList;
            _emailService = emailService;
            LoadClientInfo();
            LoadCommands();
            _currentTemplate = HelpSupportTemplate.Main;
        }
        /// <summary>
        /// The product must be non-null, because its Name preselects SelectedProblemApp. Fields are
        /// assigned directly rather than through setters, so nothing is notified during
        /// construction.
        /// </summary>
        public HelpAndSupportViewModel(ProductModel product, List<string> productList, IEventAggregator eventAggregator, List<ILicenseItem> activeLicenses, IEmailService emailService, ProductModel parentProduct)
        {
            SupportEmailText =  AppStoreSourceConstants.GetContactUsEmail();
            _eventAggregator = eventAggregator;
            _currentProduct = product;
            _appList = productList;
            _allActiveLicenses = activeLicenses;
            _emailService = emailService;
            _parentProduct = parentProduct;
            LoadClientInfo();
            LoadCommands();
            _selectedProblemApp = CurrentProduct.Name;
            _currentTemplate = HelpSupportTemplate.Main;
        }

        private void LoadCommands()
        {
            GoBackCommand = new RelayCommand(GoBack);
            ContactSupportCommand = new RelayCommand(OpenSupportForm);
            EmailUsSupportCommand = new RelayCommand(EmailUsSupport);
            BackToHelpMainCommand = new RelayCommand(GoBackToMainHelpWindow);
            // CanSendHelpRequest is the predicate that decides whether the send command is
            // enabled.
            SendHelpRequestCommand = new RelayCommandWithRS(SendHelpAndSupportRequestAsync, CanSendHelpRequest);
            OpenLinkCommand = new RelayCommand<string>(OpenLink);
        }

        private void EmailUsSupport(object obj)
        {
            // Builds a mailto URI from the same contact address that SupportEmailText shows.
            HttpLinkLauncher.OpenLink("mailto:" + AppStoreSourceConstants.GetContactUsEmail());
        }

        private void OpenLink(string link)
        {
            HttpLinkLauncher.OpenLink(link);
        }

        /// <summary>
        /// Every condition must hold. Because &amp;&amp; short-circuits, the server reachability
        /// check runs only once all fields are valid. For example, a first name of "  " fails
        /// IsNullOrWhiteSpace and returns false before any network check. Issue type and app only
        /// need to be non-empty.
        /// </summary>
        private bool CanSendHelpRequest(object obj)
        {
            return !string.IsNullOrWhiteSpace(ClientInfo.Firstname)
                && !string.IsNullOrWhiteSpace(ClientInfo.Surname)
                && !string.IsNullOrWhiteSpace(ClientInfo.Company)
                && EmailValidationUtils.IsValidEmail(ClientInfo.Email)
                && !string.IsNullOrWhiteSpace(UserMessage)
                && !string.IsNullOrEmpty(SelectedIssueType)
                && !string.IsNullOrEmpty(SelectedProblemApp)
                && InternetConnectionService.ServerConnectionAvailable();
        }

        /// <summary>
        /// Because this is async void, the command returns at the first await and the outcome is
        /// handled later. A null response logs and shows the error box, a success status switches
        /// to the sent page, and any other status logs the code and shows the error box. The
        /// response is disposed when the method ends.
        /// </summary>
        private async void SendHelpAndSupportRequestAsync(object obj)
        {
            var requestModel = new SupportRequestModel(ClientInfo, UserMessage, SelectedIssueType, SelectedProblemApp, _allActiveLicenses);
            requestModel.RevitVersion = RegistyConstants.CurrentRevitVersion;
            // Localized texts are resolved before sending, with the second argument as the
            // fallback text.
            string caption = MuiHelper.TranslateText("labelTOOLS4BIMDock", "Northwind Dock");
            var successMessage = MuiHelper.TranslateText("messageEmailSent", "Email was succesfully sent.");
            var messageError = MuiHelper.TranslateText("messageEmailError", "Something went wrong.\nCould not send email.");
            var vendor = ThemeManager.GetVendorValue();
            var url = ThemeManager.GetSupportRequestUrl();
            var messageService = new MessageService();
            var webResponseReader = new WebResponseReader();
            LoggerInternal.WriteLine("Sending support email");
            using var responseMessage = await _emailService.SendEmail(url, requestModel.GetRequestFormat());
            if (responseMessage == null)
            {
                LoggerInternal.WriteLine("Help support response is null");
                messageService.ShowMessage(messageError, caption);
                return;
            }
            else if (responseMessage.IsSuccessStatusCode)
            {
                string responseMail = string.Empty;
                responseMail = await responseMessage.Content.ReadAsStringAsync();
                // On success no message box appears; the view switches to the confirmation page
                // instead.
                CurrentViewTemplate = HelpSupportTemplate.HelpSupportRequestSent;
                return;
            }
            else
            {
                LoggerInternal.WriteLine($"Help support response is not null. Response StatusCode is - {responseMessage.StatusCode}");
                messageService.ShowMessage(messageError, caption);
                return;
            }
        }
       
        private void GoBackToMainHelpWindow(object obj)
        {
            CurrentViewTemplate = HelpSupportTemplate.Main;
        }
        private void OpenSupportForm(object obj)
        {
            CurrentViewTemplate = HelpSupportTemplate.HelpSupportForm;
        }
        /// <summary>
        /// From the main or sent page it navigates out, and from the form it returns to the main
        /// page; any other template does nothing. For example, on the sent page with CurrentProduct
        /// set and a parent product present, the parent's detail view opens.
        /// </summary>
        private void GoBack(object obj)
        {
            if (CurrentViewTemplate == HelpSupportTemplate.Main || CurrentViewTemplate == HelpSupportTemplate.HelpSupportRequestSent)
            {
                // With no product the only sensible target is the apps list, so it opens that and
                // stops.
                if (CurrentProduct == null)
                {
                    _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs
                    {
                        ViewModelType = typeof(AppsViewModel)
                    });
                    return;
                }
            }
            // This is reached only with CurrentProduct set, since the null case already returned
            // above.
            if (CurrentViewTemplate == HelpSupportTemplate.Main || CurrentViewTemplate == HelpSupportTemplate.HelpSupportRequestSent)
            {
                var product = CurrentProduct;
                if (_parentProduct != null)
                {
                    product = _parentProduct;
                }
                _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs
                {
                    ViewModelType = typeof(ProductDetailViewModel),
                    Pack = product
                });
                return;
            }
            if (CurrentViewTemplate == HelpSupportTemplate.HelpSupportForm)
            {
                CurrentViewTemplate = HelpSupportTemplate.Main;
                return;
            }
        }
        /// <summary>
        /// If no client info is stored yet, an empty ClientInfoModel is used, so the wrappers and
        /// CanSendHelpRequest never dereference null here.
        /// </summary>
        private void LoadClientInfo()
        {
            this._clientInfoProvider = ClientInfoProvider.ConstructRepository();
            var clientInfoProvider = this._clientInfoProvider.Load();
            if (clientInfoProvider.ClientInfo == null)
            {
                ClientInfo = new ClientInfoModel();
                return;
            }
            ClientInfo = clientInfoProvider.ClientInfo;
        }
        /// <summary>
        /// Returns null because there is no object-level error; errors are reported only per
        /// property through the indexer.
        /// </summary>
        public string Error { get { return null; } }

        /// <summary>
        /// Binding calls this with a property name and gets a localized message, or null when
        /// valid. Names not listed return null and are recorded as valid. For example, an Email of
        /// "abc" fails IsValidEmail, returns the valid-email message and sets errors["Email"] to
        /// true.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                string enterField = MuiHelper.TranslateText("labelRequiredField", "Required field");
                switch (columnName)
                {
                    case "FirstName":
                        if (string.IsNullOrWhiteSpace(FirstName))
                        {
                            result = enterField;
                        }
                        break;
                    case "LastName":
                        if (string.IsNullOrWhiteSpace(LastName))
                        {
                            result = enterField;
                        }
                        break;
                    case "Email":
                        if (!EmailValidationUtils.IsValidEmail(Email))
                        {
                            result = MuiHelper.TranslateText("messageEnterValidEmail", "Enter valid email");
                        }
                        break;
                    case "Company":
                        if (string.IsNullOrWhiteSpace(Company))
                        {
                            result = enterField;
                        }
                        break;
                    case "UserMessage":
                        if (string.IsNullOrWhiteSpace(UserMessage))
                        {
                            result = enterField;
                        }
                        break;
                }

                // Records the outcome of every check so HasErrorsLocal reflects the latest
                // validation. Only names the binding has queried appear here.
                if (errors.ContainsKey(columnName))
                    errors[columnName] = result != null;
                else
                    errors.Add(columnName, result != null);

                return result;
            }
        }

        /// <summary>
        /// Returns true only when the value is non-empty and equal to Email under the ordinal,
        /// case-sensitive comparison that string == uses.
        /// </summary>
        private bool IsValidConfirmedEmail(string confirmedEmail)
        {
            try
            {
                if (!string.IsNullOrEmpty(confirmedEmail) && confirmedEmail == Email)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when any recorded field failed its last check. It is false before any field has
        /// been validated.
        /// </summary>
        public bool HasErrorsLocal()
        {
            try
            {
                return errors.Values.Any(x => x == true);
            }
            catch { }
            return false;
        }
    }
    public class HelpSupportProblemDescription
    {
        /// <summary>
        /// A static initializer translates these once, on first use of the class, so the language
        /// active at that moment fixes the texts for the rest of the process.
        /// </summary>
        public static List<string> ProblemDesriptions = new List<string>()
        {
            MuiHelper.TranslateText("problemDescriptionDownloading", "Downloading"),
            MuiHelper.TranslateText("problemDescriptionInstallation", "Installation"),
            MuiHelper.TranslateText("problemDescriptionLicenseActivation", "License activation"),
            MuiHelper.TranslateText("problemDescriptionLibraryPreparation", "Library preparation"),
            MuiHelper.TranslateText("problemDescriptionUsability", "Usability"),
            MuiHelper.TranslateText("problemDescriptionOther", "Other")
        };
    }
}
