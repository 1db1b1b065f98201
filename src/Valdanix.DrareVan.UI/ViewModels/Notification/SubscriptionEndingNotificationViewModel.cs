/*
 * Builds a single-product reminder that a subscription, maintenance or network activation service
 * is running out. The constructor first computes the whole days left and the visibility, then uses
 * that count to pick the title and message by activation status and license type. The renew button
 * opens the theme's shop URL. The remind-later button hides the notification and records its key
 * in NotificationController.SubscriptionNotifications so it is not shown again.
 */
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.UI.Controllers;
using Prism.Events;
using System;
using System.Windows.Input;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Themes;

namespace Valdanix.DrareVan.UI.ViewModels.Notification
{
 
    public class SubscriptionEndingNotificationViewModel : ModelBase, INotificationViewModel
    {
        #region Fields
        private string _title;
        private string _message;
        private string _button1Text;
        private string _button2Text;
        private bool _isNotificationVisible;
        private int _subscriptionDaysLeft;
        private IEventAggregator _eventAggregator;
        private string _notificationKey;

        #endregion

        #region Constructor

        public SubscriptionEndingNotificationViewModel(IEventAggregator eventAggregator, DateTime validUntilDate, AppActivationStatus activationStatus, LicenseType licenseType, string productName)
        {
            _eventAggregator = eventAggregator;
            // The key joins the product name with the expiry date's default string form, so a
            // renewed date gives a new key and a dismissed reminder can show again.
            _notificationKey = productName + validUntilDate.ToString();
            // Runs before the texts are built, since the messages use _subscriptionDaysLeft.
            SetNotificationVisibility(validUntilDate);            

            // && binds tighter than ||, so this is Maintenance alone, or ServerMaintenance with a
            // network product; the next branch reads the same way for ExpirationSoon and
            // ServerSubscription.
            if (activationStatus == AppActivationStatus.Maintenance || activationStatus == AppActivationStatus.ServerMaintenance && licenseType == LicenseType.NetworkProduct)
            {
                Title = MuiHelper.TranslateText("titleMaintenanceExpiring", "Expiring maintentance");
                Message = string.Format(MuiHelper.TranslateText("notificationMaintenanceEnding", "Please note that maintenance of {0} is about to expire in {1} days. "), productName, _subscriptionDaysLeft);
            }
            else if(activationStatus == AppActivationStatus.ExpirationSoon || activationStatus == AppActivationStatus.ServerSubscription && licenseType == LicenseType.NetworkProduct)
            {
                Title = MuiHelper.TranslateText("titleSubscriptionExpiring", "Expiring subscription");
                Message = string.Format(MuiHelper.TranslateText("messageSubscriptionExpiring", "Please note that subscription of {0} is about to expire in {1} days. "), productName, _subscriptionDaysLeft);
            }
            else if (licenseType == LicenseType.NetworkService)
            {
                Title = MuiHelper.TranslateText("titleNetworkExpiring", "Expiring network activation service");
                Message = string.Format(MuiHelper.TranslateText("messageNetworkExpiring", "Please note that network activation service is about to expire in {0} days. "), _subscriptionDaysLeft);
            }

            // If none of the three branches matched, Title and Message remain null; the visibility
            // set earlier does not depend on them.
            Button1Text = MuiHelper.TranslateText("buttonRenewNow", "Renew now");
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
        private void OpenLicensesManagement()
        {
            // Asks subscribers of OpenViewEvent to open the view for ActivationViewModel.
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = typeof(ActivationViewModel) });
        }

        private void CloseNotificationWindow(object obj)
        {
            IsNotificationVisible = false;
            NotificationController.SubscriptionNotifications.Add(_notificationKey, true);
        }

        private void OpenWebsiteToBuy(object obj)
        {
            HttpLinkLauncher.OpenLink(ThemeManager.GetValue("ShopUrl"));
        }

        private void SetNotificationVisibility(DateTime validUntilDate)
        {
            // Ceiling counts a partial day as a whole one: 29.2 days gives 30 and shows the
            // reminder, 0.4 gives 1, and a date less than a day past gives 0, which still shows.
            _subscriptionDaysLeft = (int)Math.Ceiling((validUntilDate - DateTime.Now).TotalDays);
            var contains = NotificationController.SubscriptionNotifications.ContainsKey(_notificationKey);
            // Only the exact counts 30, 1 and 0 show it, and only while this key has not been
            // dismissed.
            if ((_subscriptionDaysLeft == 30 || _subscriptionDaysLeft == 1 || _subscriptionDaysLeft == 0) && !contains)
            {
                IsNotificationVisible = true;
            }
            else
            {
                IsNotificationVisible = false;
            }
        }
        #endregion
    }
}
