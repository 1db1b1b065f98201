/*
 * Shows a notice, visible from construction, that a newer dock version exists. The Update button
 * publishes the DownloadAndInstallDockUpdate event through the event aggregator and hides the
 * notice; Remind later only hides it. No dismissal key is kept, so every new instance shows again.
 */
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models.BaseClasses;
using Prism.Events;
using System.Windows.Input;
using Valdanix.DrareVan.Mui;

namespace Valdanix.DrareVan.UI.ViewModels.Notification
{
    public class UpdateNotificationViewModel : ModelBase, INotificationViewModel
    {
        #region Fields

        private string _title;
        private string _message;
        private string _button1Text;
        private string _button2Text;
        private bool _isNotificationVisible;

        private IEventAggregator _eventAggregator;

        #endregion

        #region Constructor

        public UpdateNotificationViewModel(IEventAggregator eventAggregator)
        {
            // Held for the Update command, which publishes on it.
            _eventAggregator = eventAggregator;
            // Visibility is set unconditionally; no date or dismissal record is consulted.
            IsNotificationVisible = true;
            Title = MuiHelper.TranslateText("notificationUpdateAvailable", "New version available");
            Message = MuiHelper.TranslateText("messageUpdateAvailableForDock", "An update for IXSATO Dock is available!");
            Button1Text = MuiHelper.TranslateText("buttonUpdate", "Update");
            Button2Text = MuiHelper.TranslateText("buttonRemindMeLater", "Remind later");
            Button1Command = new RelayCommand(DownloadAndInstallDockUpdate);
            Button2Command = new RelayCommand(CloseNotificationWindow);
        }

        private void DownloadAndInstallDockUpdate(object obj)
        {
            // The event carries no payload; downloading and installing are left to its
            // subscribers.
            _eventAggregator.GetEvent<DownloadAndInstallDockUpdate>().Publish();
            IsNotificationVisible = false;
        }

        #endregion

        #region Properties

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(); }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged();
            }
        }

        public string Button1Text
        {
            get => _button1Text;
            set
            {
                _button1Text = value;
                OnPropertyChanged();
            }
        }

        public string Button2Text
        {
            get => _button2Text;
            set
            {
                _button2Text = value;
                OnPropertyChanged();
            }
        }       

        public bool IsNotificationVisible
        {
            get => _isNotificationVisible;
            set
            {
                _isNotificationVisible = value;
                OnPropertyChanged();
            }
        }
         
        public ICommand Button1Command { get; set; }
        public ICommand Button2Command { get; set; }
        #endregion

        #region Methods
        private void CloseNotificationWindow(object obj)
        {
            // Hides only this instance; nothing is written to NotificationController.
            IsNotificationVisible = false;
        }

        #endregion
    }
}
