/*
 * Drives a two-button notification that offers license activation. The constructor fills the
 * title, message and both captions through MuiHelper.TranslateText, each with an English fallback,
 * and starts the notification visible. The first button publishes OpenViewEvent naming
 * ActivationViewModel and leaves opening that view to whoever subscribes. The second hides the
 * notification and records in the stored DockLoadingSettings that the dock is no longer opening
 * for the first time.
 */
using System.Windows.Input;
using Valdanix.DrareVan.Events;
using Prism.Events;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Mui;

namespace Valdanix.DrareVan.UI.ViewModels.Notification
{
    public class GeneralNotificationViewModel : ModelBase, INotificationViewModel
    {
        private string _title;
        private string _message;
        private string _button1Text;
        private string _button2Text;
        private bool _isNotificationVisible;
        private IEventAggregator _eventAggregator;
        private IRepository<DockLoadingSettings> _dockLoadingSettingsProvider;

        public GeneralNotificationViewModel(IEventAggregator eventAggregator, IRepository<DockLoadingSettings> dockLoadingSettingsProvider)
        {
            _eventAggregator = eventAggregator;
            // Starts shown. Within this class only CloseNotificationWindow sets the flag back to
            // false, and the view binds to it.
            IsNotificationVisible = true;
            _dockLoadingSettingsProvider = dockLoadingSettingsProvider;
            Title = MuiHelper.TranslateText("notificationAlreadyHaveActivationKey", "Already have activation code?");
            Message = MuiHelper.TranslateText("notificationStartActivatingRightAway", "If you already have activation code, feel free to start activating your tool(s) right away.");
            Button1Text = MuiHelper.TranslateText("buttonActivateLicenses", "Activate licenses");
            Button2Text = MuiHelper.TranslateText("buttonLater", "Later");

            // The first button leaves the notification visible, so choosing to activate does not
            // clear the first-time flag; only the Later button does.
            Button1Command = new RelayCommand(OpenLicensesManagement);
            Button2Command = new RelayCommand(CloseNotificationWindow);
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string Button1Text
        {
            get { return _button1Text; }
            set
            {
                _button1Text = value;
                OnPropertyChanged(nameof(Button1Text));
            }
        }

        public string Button2Text
        {
            get { return _button2Text; }
            set
            {
                _button2Text = value;
                OnPropertyChanged(nameof(Button2Text));
            }
        }

        public bool IsNotificationVisible
        {
            get { return _isNotificationVisible; }
            set
            {
                _isNotificationVisible = value;
                OnPropertyChanged(nameof(IsNotificationVisible));
            }
        }

        public ICommand Button1Command { get; set; }
        public ICommand Button2Command { get; set; }

        private void OpenLicensesManagement(object obj)
        {
            // Only the view model type is sent, and the subscriber decides how to open it.
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = typeof(Activation.ActivationViewModel) });
        }

        private void CloseNotificationWindow(object obj)
        {
            // Hidden before the settings are touched, so the notification disappears even if
            // loading or saving the settings then throws.
            IsNotificationVisible = false;

            // Reads the current settings, changes one flag and writes the whole object back, so
            // the other loaded values are saved unchanged.
            DockLoadingSettings dockLoadingSettingsModel = _dockLoadingSettingsProvider.Load();
            dockLoadingSettingsModel.DockOpenFirstTime = false;
            _dockLoadingSettingsProvider.Save(dockLoadingSettingsModel);
        }
    }
}
