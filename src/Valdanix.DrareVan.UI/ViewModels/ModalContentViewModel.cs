/*
 * Drives one reusable modal overlay whose layout is chosen by WindowType. Message, Title, Progress
 * and the feature lists supply its content, and IsVisible shows or hides it. The constructor wires
 * every command and subscribes to download progress events, so the progress text updates while the
 * modal is open without further calls. Yes/no answers, auto-activation and the feature install
 * choices all end in YesNoClicked, which records YesNoResult, hides the modal and raises Closed.
 * Feature selection writes IsSelectedForInstall onto the AppModel objects held in
 * ActivatedProducts or ActivatedApps, so whoever supplied those lists sees the choices on the same
 * objects.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Prism.Events;
#endregion

namespace Valdanix.DrareVan.UI.ViewModels
{
    public class ModalContentViewModel : ModelBase
    {
        #region Events

        /// <summary>
        /// Raised by YesNoClicked only after YesNoResult is set and IsVisible is cleared, so a
        /// handler reads the final answer.
        /// </summary>
        public event Action Closed;

        #endregion Events

        #region Public Constructors

        public ModalContentViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            OkCommand = new RelayCommand(CloseModalWindow);
            YesNoCommand = new RelayCommand<string>(YesNoClicked);
            CancelCommand = new RelayCommand(CancelDownload);
            UpdateDockCommand = new RelayCommand(DownloadAndInstallDockUpdate);
            DownloadFeatureActionCommand = new RelayCommand(DownloadFeatureActionCommandExecute);
            // Continue is gated by CanGetTrialCode, so it stays disabled until LoadClientInfo has
            // created ClientInfoVM, its client info has no local errors and the server is
            // reachable.
            AutoActivationContinueCommand = new RelayCommandWithRS(AutoActivationContinueCommandExecute, CanGetTrialCode);
            AutoActivationCancelCommand = new RelayCommand(AutoActivationCancelCommandExecute);
            // Each DownloadProgressChangedEvent rewrites Progress and Message through
            // SetDownloadProgressWindow.
            _eventAggregator.GetEvent<DownloadProgressChangedEvent>().Subscribe(SetDownloadProgressWindow);
        }

        #endregion Public Constructors

        #region Public Enums

        /// <summary>
        /// Bound views read WindowType to choose the modal's content; nothing in this class
        /// branches on these values.
        /// </summary>
        public enum ModalContentWindowType
        {
            AppDownloadProgress,
            MessageBox,
            AwaitForServer,
            YesNoMessage,
            DownloadProgressBar,
            UpdateDockMessage,
            DisableAll,
            LoadingIntro,
            SuccessfullUpdateMessage,
            DeactivationMessage,
            DownloadFeatureList,
            RegistrationForm
        }

        #endregion Public Enums

        #region Public Properties



        public ICommand OkCommand { get; private set; }
        public ICommand YesNoCommand { get; private set;}
        public ICommand CancelCommand
        {
            get; private set;
        }
        public ICommand UpdateDockCommand
        {
            get; private set;
        }
        public ICommand DownloadFeatureActionCommand
        {
            get; private set;
        }
        public ICommand AutoActivationContinueCommand
        {
            get; private set;
        }
        public ICommand AutoActivationCancelCommand
        {
            get; private set;
        }

        /// <summary>
        /// Each setter raises PropertyChanged with the property name as a string literal, so
        /// renaming a property means updating that string or bindings stop refreshing.
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        public bool YesNoResult
        {
            get { return _yesNoResult; }
            set
            {
                _yesNoResult = value;
                OnPropertyChanged("YesNoResult");
            }
        }

        /// <summary>
        /// Feature GUIDs that SelectDefault marks; null or empty means every activated app counts
        /// as a default.
        /// </summary>
        public List<string> DefaultFeatures
        {
            get
            {
                return _defaultFeatures;
            }
            set
            {
                _defaultFeatures = value;
                OnPropertyChanged("DefaultFeatures");
            }
        }

        public ModalContentWindowType WindowType
        {
            get
            {
                return _windowType;
            }
            set
            {
                _windowType = value;
                OnPropertyChanged("WindowType");
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Backed by _installProgress and set from the Value of each download progress event.
        /// </summary>
        public int Progress
        {
            get
            {
                return _installProgress;
            }
            set
            {
                _installProgress = value;
                OnPropertyChanged("Progress");
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public string IntroUrl
        {
            get
            {
                return _introUrl;
            }
            set
            {
                _introUrl = value;
                OnPropertyChanged("IntroUrl");
            }
        }

        public List<AppModel> ActivatedApps
        {
            get { return _activatedApps; }
            set
            {
                _activatedApps = value;
                OnPropertyChanged("ActivatedApps");
            }
        }

        public ClientInfoViewModel ClientInfoVM
        {
            get
            {
                return _clientInfoVM;
            }
            set
            {
                _clientInfoVM = value;
                OnPropertyChanged("ClientInfoVM");
            }
        }

        /// <summary>
        /// Must run before the auto-activation commands are usable, since CanGetTrialCode returns
        /// false while ClientInfoVM is null; each call builds a fresh repository and
        /// ClientInfoViewModel, replacing any earlier one.
        /// </summary>
        public void LoadClientInfo()
        {
            _clientInfoProvider = ClientInfoProvider.ConstructRepository();
            ClientInfoVM = new ClientInfoViewModel(_eventAggregator, _clientInfoProvider);
        }



        public List<ProductModel> ActivatedProducts
        {
            get { return _activatedProducts; }
            set
            {
                _activatedProducts = value;
                OnPropertyChanged("ActivatedProducts");
            }
        }
        #endregion Public Properties

        #region Private Fields

        private IEventAggregator _eventAggregator;

        private IRepository<ClientInfoProvider> _clientInfoProvider;
        private ModalContentWindowType _windowType;
        private string _message;
        private int _installProgress;
        private bool _isVisible;
        private bool _yesNoResult;
        private string _title;
        private List<string> _defaultFeatures;
        private string _introUrl;        
        private List<AppModel> _activatedApps;
        private List<ProductModel> _activatedProducts;
        private ClientInfoViewModel _clientInfoVM;
        #endregion Private Fields

        #region Private Methods
        private void CloseModalWindow(object obj)
        {
            IsVisible = false;
        }

        private void SetDownloadProgressWindow(DownloadProgressChangedEventArgs args)
        {
            Progress = args.Value;
            // Matching product and app names are shown once, otherwise both appear: product Suite
            // and app Editor give the translated prefix, then Suite - Editor.
            if (args.ProductName == args.AppName)
                Message = MuiHelper.TranslateText("messageDownloading", "Downloading") + " " + args.ProductName;
            else
                Message = MuiHelper.TranslateText("messageDownloading", "Downloading") + " " + args.ProductName + " - " + args.AppName;
        }

        private void YesNoClicked(string param)
        {
            // bool.Parse accepts only True or False, ignoring case, so the command parameter must
            // be one of those strings; other text throws FormatException.
            YesNoResult = bool.Parse(param);
            CloseModalWindow(null);
            Closed.Invoke();
        }

        private void CancelDownload(object obj)
        {
            // Only announces the cancellation; the modal stays visible until something else hides
            // it.
            _eventAggregator.GetEvent<CancelDownloadEvent>().Publish();
        }
        private void DownloadAndInstallDockUpdate(object obj)
        {
            // Publishes the update request first, then hides the modal without waiting for any
            // result.
            _eventAggregator.GetEvent<DownloadAndInstallDockUpdate>().Publish();
            IsVisible = false;
        }
        private bool CanGetTrialCode(object obj)
        {
            return ClientInfoVM != null && ClientInfoVM.ClientInfo != null && !ClientInfoVM.HasErrorsLocal() && InternetConnectionService.ServerConnectionAvailable();
        }
        private void AutoActivationContinueCommandExecute(object obj)
        {
            // Validation is checked again when the command runs; with errors nothing is saved and
            // the modal stays open.
            if (!ClientInfoVM.HasErrorsLocal())
            {
                ClientInfoVM.AppStoreActivationSaveClientInfo();
                YesNoClicked(bool.TrueString);
            }
        }

        private void AutoActivationCancelCommandExecute(object obj)
        {
            // Reports a No answer, so YesNoResult becomes false and Closed is raised.
            YesNoClicked(bool.FalseString);
        }

        private void DownloadFeatureActionCommandExecute(object obj)
        {
            // The parameter must be a boxed DownloadFeatureAction; a value of any other type, or
            // null, becomes null here and the call does nothing.
            var action = (obj as DownloadFeatureAction?);
            if (action == null) return;
            switch (action)
            {
                case DownloadFeatureAction.SelectNone:
                    MarkAppsToInstall(DownloadFeatureAction.SelectNone);                    
                    break;
                case DownloadFeatureAction.SelectAll:
                    MarkAppsToInstall(DownloadFeatureAction.SelectAll);                    
                    break;
                case DownloadFeatureAction.SelectDefault:
                    // SelectDefault only adds selections, so everything is cleared first;
                    // otherwise apps selected earlier by SelectAll would stay selected.
                    MarkAppsToInstall(DownloadFeatureAction.SelectNone);
                    MarkAppsToInstall(DownloadFeatureAction.SelectDefault);
                    break;
                case DownloadFeatureAction.InstallSelected:
                    YesNoClicked(bool.TrueString);
                    break;
                case DownloadFeatureAction.InstallAll:
                    MarkAppsToInstall(DownloadFeatureAction.SelectAll);
                    YesNoClicked(bool.TrueString);
                    break;
                // Clears every selection and then confirms, so the answer is yes with no app
                // marked for install.
                case DownloadFeatureAction.ActivationOnly:
                    MarkAppsToInstall(DownloadFeatureAction.SelectNone);
                    YesNoClicked(bool.TrueString);
                    break;
                default:
                    break;
            }

        }

        public void MarkAppsToInstall(DownloadFeatureAction installAction)
        {
            switch(installAction)
            {
                case DownloadFeatureAction.SelectNone:
                    markAllApps(false);
                    break;
                case DownloadFeatureAction.SelectAll:
                    markAllApps(true);
                    break;
                case DownloadFeatureAction.SelectDefault:
                    // Defaults act on ActivatedApps only and leave ActivatedProducts untouched;
                    // with ActivatedApps null nothing changes.
                    if (ActivatedApps != null)
                    {
                        if (DefaultFeatures != null && DefaultFeatures.Any())
                        {
                            foreach (var installByDefaultGuid in DefaultFeatures)
                            {
                                // GUIDs are compared case-insensitively through ToUpper, so
                                // default abc matches app ABC. With duplicate GUIDs only the first
                                // matching app is selected, and defaults with no match are
                                // skipped.
                                var selApp = ActivatedApps.Where(x => x.Guid.ToUpper() == installByDefaultGuid.ToUpper()).FirstOrDefault();
                                if (selApp != null)
                                {
                                    selApp.IsSelectedForInstall = true;
                                }
                            }
                        }
                        else
                        {
                            // No default list was given, so every activated app is treated as a
                            // default.
                            ActivatedApps.ForEach(x => x.IsSelectedForInstall = true);
                        }
                        
                    }
                    break;
            }
        }        

        /// <summary>
        /// ActivatedProducts takes precedence: when it is non-null, only each product's Features
        /// are rewritten and ActivatedApps is ignored, even if both are set.
        /// </summary>
        private void markAllApps(bool rewriteTo)
        {
            if (ActivatedProducts != null)
            {
                foreach (var product in ActivatedProducts)
                {
                    product.Features.ForEach(app => app.IsSelectedForInstall = rewriteTo);
                }
            }
            else if(ActivatedApps != null)
            {
                foreach (var app in ActivatedApps)
                {
                    app.IsSelectedForInstall = rewriteTo;
                }
            }
        }
        #endregion Private Methods


    }
}
