/*
 * Backs a single-button notification telling the user the App Store cannot be reached. The
 * constructor loads a localized title, message and Ok caption with English fallbacks, shows the
 * notification, and binds the first button to hiding it. No second caption or command is assigned
 * here, so both stay null unless set from outside. The view closes through the
 * IsNotificationVisible binding.
 */
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Mui;
using Prism.Events;
using System.Windows.Input;

namespace Valdanix.DrareVan.UI.ViewModels.Notification
{
    public class NoInternetConnectionNotificationViewModel : ModelBase, INotificationViewModel
    {
        private string _title;
        private string _message;
        private string _button1Text;
        private string _button2Text;
        private bool _isNotificationVisible;
        private IEventAggregator _eventAggregator;

        public NoInternetConnectionNotificationViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Visible from construction; CloseNotificationWindow is the only code in this class
            // that sets it back to false.
            IsNotificationVisible = true;
            Title = MuiHelper.TranslateText("titleCannotAccessAppStore", "Cannot access AppStore");
            Message = MuiHelper.TranslateText("messageCanNotAccessAppStore", "Cannot access App Store. App Store server is down, or You have no Internet access.");
            Button1Text = MuiHelper.TranslateText("buttonOk", "Ok");
            // Ok only hides the notification: nothing is published or persisted, unlike the Later
            // button of the activation notification.
            Button1Command = new RelayCommand(CloseNotificationWindow);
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

        private void CloseNotificationWindow(object obj)
        {
            // Only the visibility flag changes and the title and message keep their values, so
            // setting the flag back to true shows the same text again.
            IsNotificationVisible = false;
        }
    }
}
