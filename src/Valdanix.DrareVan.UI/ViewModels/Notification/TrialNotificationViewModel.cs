/*
 * Builds the reminder for one product's trial that ends within three days. The constructor works
 * out the days left and the visibility first, then fills the texts with that count. Buy opens the
 * theme's shop URL. Remind later hides the notification and records its key in
 * NotificationController.TrialNotifications so it stays hidden.
 */
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.UI.Controllers;
using Prism.Events;
using System;
using System.Windows.Input;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Themes;

namespace Valdanix.DrareVan.UI.ViewModels.Notification
{

    public class TrialNotificationViewModel : ModelBase, INotificationViewModel
    {
        #region Fields
        private string _title;
        private string _message;
        private string _button1Text;
        private string _button2Text;
        private bool _isNotificationVisible;
        private int _trialTimeLeft;
        private IEventAggregator _eventAggregator;
        private string _notificationKey;

        #endregion

        #region Constructor
        public TrialNotificationViewModel(IEventAggregator eventAggregator, DateTime validUntilDate, string productName)
        {
            _eventAggregator = eventAggregator;
            // Product name plus the end date's default string form, so a new trial end date yields
            // a key that was never dismissed.
            _notificationKey = productName + validUntilDate.ToString();
            SetNotificationVisibility(validUntilDate);
            Title = MuiHelper.TranslateText("titleExpiringTrial", "Expiring trial");
            // Message uses _trialTimeLeft, so SetNotificationVisibility must run before this line.
            Message = string.Format(MuiHelper.TranslateText("messageTrialExpiring", "Please note that trial of {0} is about to expire in {1} days. "), productName, _trialTimeLeft);
            Button1Text = MuiHelper.TranslateText("buttonBuy", "Buy");
            Button2Text = MuiHelper.TranslateText("buttonRemindMeLater", "Remind later");
            Button1Command = new RelayCommand(OpenWebsiteToBuy);
            Button2Command = new RelayCommand(CloseNotificationWindow);
        }

        #endregion

        #region Properties

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged();
            }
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
            IsNotificationVisible = false;
            // Stores the key checked in SetNotificationVisibility, so later instances for the same
            // product and end date start hidden.
            NotificationController.TrialNotifications.Add(_notificationKey, true);
        }

        private void OpenWebsiteToBuy(object obj)
        {
            HttpLinkLauncher.OpenLink(ThemeManager.GetValue("ShopUrl"));
        }

        private void SetNotificationVisibility(DateTime validUntilDate)
        {
            // Ceiling rounds up: 2.1 days gives 3 and 3.4 gives 4; less than a day past the end
            // gives 0, not a negative number.
            _trialTimeLeft = (int)Math.Ceiling((validUntilDate - DateTime.Now).TotalDays);

            // Only a full day or more past the end gives a negative count and keeps the reminder
            // hidden.
            if (_trialTimeLeft < 0)
            {
                IsNotificationVisible = false;

            }
            else
            {
                var contains = NotificationController.TrialNotifications.ContainsKey(_notificationKey);
                // Counts 0 through 3 show the reminder unless its key was dismissed, so 4 days or
                // more stays hidden.
                if (_trialTimeLeft <= 3 && !contains)
                {
                    IsNotificationVisible = true;
                }
                else
                {
                    IsNotificationVisible = false;
                }
            }

        }
        #endregion
    }
}
