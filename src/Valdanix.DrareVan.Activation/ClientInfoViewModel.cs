/*
 * Backs a client-information form used during activation: it loads a stored client record through
 * a repository, exposes its fields as bindable properties, validates them through IDataErrorInfo
 * and writes the record back. The constructor loads the record and stamps it with the session user
 * before any binding reads it. Each validation lookup records a pass/fail flag per property in a
 * shared dictionary, and HasErrorsLocal later reads those flags, so they reflect only properties
 * the view has already asked about. Continuing saves first, then publishes the continue and
 * return-to-activation events only when no flag is set and a newsletter choice exists. Country and
 * the three business fields each store a code plus a display text resolved from static lookup
 * tables.
 */
using Ac.Logging;
using Valdanix.DrareVan.Activation.Events;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.DrareVan.Style.ValidationUtils;
using Valdanix.DrareVan.Themes;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Valdanix.DrareVan.Activation
{
    public class ClientInfoViewModel : ViewModelBaseWithUIValidation, IDataErrorInfo, IViewModel
    {
        ClientInfoModel _clientInfo;

        public Dispatcher ParentDispatcher { get; set; }
        IEventAggregator _eventAggregator;
        IRepository<ClientInfoProvider> _clientInfoProvider;
        /// <summary>
        /// Latest validation result per property name, true when that property failed. Entries
        /// appear only when the indexer is queried, so a field the view never validated counts as
        /// valid in HasErrorsLocal.
        /// </summary>
        Dictionary<string, bool> errors = new Dictionary<string, bool>();

        public ClientInfoViewModel(IEventAggregator eventAggregator, IRepository<ClientInfoProvider> clientInfoProvider)
        {
            _eventAggregator = eventAggregator;
            _clientInfoProvider = clientInfoProvider;
            // Loading here makes ClientInfo non-null before any bound property getter dereferences
            // it, since none of those getters check for null.
            LoadClientInfo();

            CancelCommand = new RelayCommand(GoBackToActivationWindow);
            ActivationCommand = new RelayCommand(ContinueActivation);
        }

        public ICommand ActivationCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ClientInfoModel ClientInfo
        {
            get { return _clientInfo; }
            set
            {
                _clientInfo = value;
                OnPropertyChanged("ClientInfo");
            }
        }

        /// <summary>
        /// Falls back to an empty model when the stored provider has no client record, so the form
        /// starts blank rather than null.
        /// </summary>
        private void LoadClientInfo()
        {
            ClientInfoProvider provider = _clientInfoProvider.Load();
            if (provider.ClientInfo != null)
            {
                ClientInfo = provider.ClientInfo;
            }
            else
            {
                ClientInfo = new ClientInfoModel();
            }

            // Both branches reach this, so the session user fields are overwritten from the
            // current session even on a record loaded from storage.
            ClientInfo.SessionLoginUserId = DockConstant.SessionLoginUserId;
            ClientInfo.SessionUserName = DockConstant.SessionUserName;
        }

        public string ComputerID
        {
            get { return ClientInfo.ComputerID; }
            set
            {
                ClientInfo.ComputerID = value;
                OnPropertyChanged("ComputerID");
            }
        }
        public string FirstName
        {
            get { return ClientInfo.Firstname; }
            set
            {
                ClientInfo.Firstname = value;
                OnPropertyChanged("FirstName");
            }
        }
        public string LastName
        {
            get { return ClientInfo.Surname; }
            set
            {
                ClientInfo.Surname = value;
                OnPropertyChanged("LastName");
            }
        }
        public string Email
        {
            get { return ClientInfo.Email; }
            set
            {
                ClientInfo.Email = value;
                OnPropertyChanged("Email");
            }
        }
        public string ConfirmedEmail
        {
            get { return ClientInfo.ConfirmedEmail; }
            set
            {
                ClientInfo.ConfirmedEmail = value;
                OnPropertyChanged("ConfirmedEmail");
            }
        }
        /// <summary>
        /// The getter is not a plain read: GetCurrentCountry may rewrite both Country and
        /// CountryCode on ClientInfo. The setter takes a code and resolves the display name from
        /// Countries; a code missing from the table leaves Country null, because FirstOrDefault
        /// yields a default pair whose Value is null.
        /// </summary>
        public string CurrentCountry
        {
            get
            {
                return GetCurrentCountry();
            }
            set
            {
                ClientInfo.Country = RegionalInfoUtils.Countries.FirstOrDefault(x => x.Key == value).Value;
                ClientInfo.CountryCode = value;
                OnPropertyChanged("CurrentCountry");
            }
        }

        /// <summary>
        /// Reconciles the stored code and name and returns the code. With no code but a name, the
        /// code is recovered by matching the name in the old country list, cut to at most three
        /// characters (a five-character old key keeps its first three), and the name is then
        /// re-read from the current table under that code. With a code, the name is re-resolved,
        /// and an unknown code clears both. With neither set, nothing changes. Any exception clears
        /// both and returns null.
        /// </summary>
        private string GetCurrentCountry()
        {
            try
            {
                if (string.IsNullOrEmpty(ClientInfo.CountryCode))
                {
                    if (!string.IsNullOrEmpty(ClientInfo.Country))
                    {
                        ClientInfo.CountryCode = (new RegionalInfoUtils()).CountriesFormOldList.FirstOrDefault(x => x.Value == ClientInfo.Country).Key;
                        // The null-conditional skips truncation when the old list had no matching
                        // name, leaving the code null so the name is cleared just below.
                        if (ClientInfo.CountryCode?.Length > 3)
                            ClientInfo.CountryCode = ClientInfo.CountryCode.Substring(0, 3);
                        if (!string.IsNullOrEmpty(ClientInfo.CountryCode))
                            ClientInfo.Country = RegionalInfoUtils.Countries.FirstOrDefault(x => x.Key == ClientInfo.CountryCode).Value;
                        else
                            ClientInfo.Country = null;
                    }
                }
                else
                {
                    ClientInfo.Country = RegionalInfoUtils.Countries.FirstOrDefault(x => x.Key == ClientInfo.CountryCode).Value;

                    if (string.IsNullOrEmpty(ClientInfo.Country))
                    {
                        ClientInfo.Country = null;
                        ClientInfo.CountryCode = null;
                    }
                }

                return ClientInfo.CountryCode;
            }
            catch
            {
                ClientInfo.Country = null;
                ClientInfo.CountryCode = null;
                return null;
            }
        }

        public bool? Newsletter
        {
            get { return ClientInfo.Newsletter; }
            set
            {
                ClientInfo.Newsletter = value;
                OnPropertyChanged("Newsletter");
            }
        }
        public List<string> CountryList => RegionalInfoUtils.CountryNames;

        /// <summary>
        /// Visible only when the selected theme name matches one of the five listed themes,
        /// ignoring case; for every other theme the business fields are hidden, and the indexer
        /// then stops requiring them.
        /// </summary>
        public Visibility AdditionalBusinessInformationFieldsVisibility
        {
            get
            {
                if (!string.Equals(ThemeManager.SelectedTheme.Name, ThemeManager.ZALTEZA.Name, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(ThemeManager.SelectedTheme.Name, ThemeManager.IxsatoUS.Name, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(ThemeManager.SelectedTheme.Name, ThemeManager.IxsatoUk.Name, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(ThemeManager.SelectedTheme.Name, ThemeManager.IxsatoAu.Name, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(ThemeManager.SelectedTheme.Name, ThemeManager.IxsatoIn.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }
        
        /// <summary>
        /// Stores the code and resolves its display text from BusinessDescriptions. A code not in
        /// the table leaves the text null while the code is still kept.
        /// </summary>
        public string CurrentBusinessDescription
        {
            get { return ClientInfo.WhatBestDescribesYourBusinessCode; }
            set
            {
                ClientInfo.WhatBestDescribesYourBusinessCode = value;
                ClientInfo.WhatBestDescribesYourBusiness = AdditionalBusinessInformationController.BusinessDescriptions.FirstOrDefault(x => x.Key == value).Value;
                OnPropertyChanged("CurrentBusinessDescription");
            }
        }
        public Dictionary<string, string> BusinessDescriptions => AdditionalBusinessInformationController.BusinessDescriptions;

        public string CurrentCompanySizeByRevenue
        {
            get { return ClientInfo.CompanySizeBasedOnRevenueCode; }
            set
            {
                ClientInfo.CompanySizeBasedOnRevenueCode = value;
                ClientInfo.CompanySizeBasedOnRevenue = AdditionalBusinessInformationController.CompanySizesByRevenue.FirstOrDefault(x => x.Key == value).Value;
                OnPropertyChanged("CurrentCompanySizeByRevenue");
            }
        }
        public Dictionary<string, string> CompanySizesByRevenue => AdditionalBusinessInformationController.CompanySizesByRevenue;

        public string CurrentNumberOfRevitUsers
        {
            get { return ClientInfo.NumberOfRevitUsersAtYourCompanyCode; }
            set
            {
                ClientInfo.NumberOfRevitUsersAtYourCompanyCode = value;
                ClientInfo.NumberOfRevitUsersAtYourCompany = AdditionalBusinessInformationController.NumberOfRevitUsers.FirstOrDefault(x => x.Key == value).Value;
                OnPropertyChanged("CurrentNumberOfRevitUsers");
            }
        }
        public Dictionary<string, string> NumberOfRevitUsers => AdditionalBusinessInformationController.NumberOfRevitUsers;

        public Dictionary<string, string> Countries => RegionalInfoUtils.Countries;

        #region IDataErrorInfo

        /// <summary>
        /// No object-level error is reported; all validation runs per property through the indexer.
        /// </summary>
        public string Error => null;
       
        /// <summary>
        /// Queried by the binding engine per property name. Besides returning the message, each
        /// call updates the errors dictionary, which is the only input HasErrorsLocal has about
        /// field validity.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string resultString = null;

                // Translated on every query, with the English text used as the fallback.
                string requiredMessageString = MuiHelper.TranslateText("labelRequiredField", "Required field");

                switch (columnName)
                {                                   
                    case nameof(FirstName):
                        if (string.IsNullOrWhiteSpace(FirstName)) resultString = requiredMessageString;
                        break;
                    case nameof(LastName):
                        if (string.IsNullOrWhiteSpace(LastName)) resultString = requiredMessageString;
                        break;
                    case nameof(Email):                 
                        if (!EmailValidationUtils.IsValidEmail(Email))  resultString = MuiHelper.TranslateText("messageEnterValidEmail", "Enter valid email");
                        break;
                    case nameof(ConfirmedEmail):
                        // Reuses the generic required message even when the field is filled but
                        // does not match Email.
                        if (!IsValidConfirmedEmail(ConfirmedEmail)) resultString = requiredMessageString;
                        break;
                    case nameof(CurrentCountry):
                        // Reading CurrentCountry here runs GetCurrentCountry, so validation can
                        // also normalise or clear the stored country fields.
                        if (string.IsNullOrWhiteSpace(CurrentCountry)) resultString = requiredMessageString;
                        break;
                    case nameof(CurrentBusinessDescription):
                        // The three business fields are required only while they are visible;
                        // hidden fields always pass.
                        if (AdditionalBusinessInformationFieldsVisibility == Visibility.Visible && string.IsNullOrWhiteSpace(CurrentBusinessDescription))
                            resultString = requiredMessageString;
                        break;
                    case nameof(CurrentCompanySizeByRevenue):
                        if (AdditionalBusinessInformationFieldsVisibility == Visibility.Visible && string.IsNullOrWhiteSpace(CurrentCompanySizeByRevenue))
                            resultString = requiredMessageString;
                        break;
                    case nameof(CurrentNumberOfRevitUsers):
                        if (AdditionalBusinessInformationFieldsVisibility == Visibility.Visible && string.IsNullOrWhiteSpace(CurrentNumberOfRevitUsers))
                            resultString = requiredMessageString;
                        break;
                }

                // Names not handled by the switch are still recorded, with false because
                // resultString stays null, so they never count as errors.
                if (errors.ContainsKey(columnName))
                    errors[columnName] = (resultString != null);
                else
                    errors.Add(columnName, (resultString != null));

                return resultString;
            }
        }

        #region Helpers

        /// <summary>
        /// Passes only when the value is non-empty and equal to Email under ordinal comparison, so
        /// a difference in letter case fails.
        /// </summary>
        private bool IsValidConfirmedEmail(string confirmedEmail)
        {
            try
            {
                return !string.IsNullOrEmpty(confirmedEmail) && confirmedEmail == Email;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Reports an error when any recorded flag is true or no newsletter choice has been made
        /// (Newsletter is null); the newsletter check does not go through the indexer. If an
        /// exception occurs, it is logged and false is returned.
        /// </summary>
        public bool HasErrorsLocal()
        {
            try
            {
                return errors.Values.Any(x => x == true) || Newsletter == null;
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:3136a77dbfa941179b367ee69f4d0404\nUnexpected error occurred", ex, LoggerInternal.MessageTypes.Error);
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Returns to the activation view without saving, so edits made on this form are not
        /// persisted.
        /// </summary>
        private void GoBackToActivationWindow(object obj)
        {
            _eventAggregator.GetEvent<OpenActivationViewEvent>().Publish(new OpenActivationViewEventArgs { ViewModelType = typeof(ActivationViewModel) });
        }

        /// <summary>
        /// The record is saved before errors are checked, so invalid input is still persisted. Only
        /// a clean form publishes the continue event, followed by the event that reopens the
        /// activation view.
        /// </summary>
        private void ContinueActivation(object obj)
        {
            if (ClientInfo != null)
            {
                SaveClientInfo();
                if (HasErrorsLocal() == false)
                {
                    _eventAggregator.GetEvent<ContinueActivationEvent>().Publish();
                    _eventAggregator.GetEvent<OpenActivationViewEvent>().Publish(new OpenActivationViewEventArgs { ViewModelType = typeof(ActivationViewModel) });
                }
            }
        }

        /// <summary>
        /// Saves without validation and without publishing any event.
        /// </summary>
        public void AppStoreActivationSaveClientInfo()
        {
            SaveClientInfo();
        }

        /// <summary>
        /// The provider is reloaded and only its ClientInfo replaced, so any other data the
        /// provider holds is written back as loaded.
        /// </summary>
        private void SaveClientInfo()
        {
            if (ClientInfo != null)
            {
                ClientInfoProvider provider = _clientInfoProvider.Load();
                provider.ClientInfo = ClientInfo;
                _clientInfoProvider.Save(provider);
            }
        }

        /// <summary>
        /// Re-derives the three business display texts from their stored codes; for example, code
        /// "3_5" yields "3-5", and a null or unknown code yields null. Exceptions are swallowed, so
        /// an earlier assignment may already have taken effect when a later one fails.
        /// </summary>
        public void AdjustKeyValuePairsValues()
        {
            try
            {
                ClientInfo.WhatBestDescribesYourBusiness = AdditionalBusinessInformationController.BusinessDescriptions.FirstOrDefault(x => x.Key == ClientInfo.WhatBestDescribesYourBusinessCode).Value;
                ClientInfo.CompanySizeBasedOnRevenue = AdditionalBusinessInformationController.CompanySizesByRevenue.FirstOrDefault(x => x.Key == ClientInfo.CompanySizeBasedOnRevenueCode).Value;
                ClientInfo.NumberOfRevitUsersAtYourCompany = AdditionalBusinessInformationController.NumberOfRevitUsers.FirstOrDefault(x => x.Key == ClientInfo.NumberOfRevitUsersAtYourCompanyCode).Value;
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Static code-to-display-text tables shared by every view model instance. The keys are the
    /// codes stored on ClientInfo, and the values are the texts shown and saved alongside them.
    /// </summary>
    public class AdditionalBusinessInformationController
    {
        public static Dictionary<string, string> BusinessDescriptions = new Dictionary<string, string>
        {
            ["prefabricated_modular_construction"] = "Prefabricated / modular construction",
            ["traditional_construction"] = "Traditional construction",
            ["design_engineering"] = "Design / engineering",
            ["manufacturing"] = "Manufacturing",
            ["other"] = "Other"
        };

        public static Dictionary<string, string> CompanySizesByRevenue = new Dictionary<string, string>
        {
            ["less_15M"] = "< €15M",
            ["more_15M"] = "> €15M"
        };

        /// <summary>
        /// Keys are codes rather than counts: "more_25" displays as "25+", and "0" is both the code
        /// and its text.
        /// </summary>
        public static Dictionary<string, string> NumberOfRevitUsers = new Dictionary<string, string>
        {
            ["0"] = "0",
            ["1_2"] = "1-2",
            ["3_5"] = "3-5",
            ["6_25"] = "6-25",
            ["more_25"] = "25+"
        };
    }
}
