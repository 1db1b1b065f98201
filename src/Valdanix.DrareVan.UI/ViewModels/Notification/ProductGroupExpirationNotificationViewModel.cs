/*
 * Combines the reminders for several expiring products of one group into a single notification.
 * The constructor sorts the products and computes each one's days left. SetNotificationText then
 * appends a line for every product that has reached a reminder threshold. The notification is
 * shown only when a line was produced and the group's key is not yet in
 * NotificationController.ProducGroupNotifications. Remind later hides it and records that key, and
 * Renew now opens the theme's shop URL.
 */
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.UI.Controllers;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Themes;

namespace Valdanix.DrareVan.UI.ViewModels.Notification
{

    public class ProductGroupExpirationNotificationViewModel : ModelBase, INotificationViewModel
    {
        #region Fields
        private string _title;
        private string _message;
        private string _button1Text;
        private string _button2Text;
        private bool _isNotificationVisible;
        /// <summary>
        /// Days left per product, filled once by CalculateSubscriptionDaysLeft and read by
        /// SetNotificationText.
        /// </summary>
        private Dictionary<ProductModel, int> _subscriptionDaysLeft;
        private IEventAggregator _eventAggregator;
        private List<ProductModel> _expiringProducts;
        private string _notificationKey;

        #endregion

        #region Constructor

        public ProductGroupExpirationNotificationViewModel(IEventAggregator eventAggregator, string productName,
            List<ProductModel> expiringProducts)
        {
            _eventAggregator = eventAggregator;
            _subscriptionDaysLeft = new Dictionary<ProductModel, int>();
            // Sorting by LicenseType sets the order of the lines in Message.
            _expiringProducts = expiringProducts.OrderBy(s => s.LicenseType).ToList();
            _notificationKey = productName;
            // Must precede SetNotificationText, whose dictionary lookup throws for a product
            // without an entry.
            CalculateSubscriptionDaysLeft();
            Title = MuiHelper.TranslateText("titleMultipleLicensesExpiring", "Expiring licenses");
            // Starting from an empty string lets lines be appended and lets the check below tell
            // whether any line was added.
            Message = "";
            SetNotificationText();
            Button1Text = MuiHelper.TranslateText("buttonRenewNow", "Renew now");
            Button2Text = MuiHelper.TranslateText("buttonRemindMeLater", "Remind later");
            Button1Command = new RelayCommand(OpenWebsiteToBuy);
            Button2Command = new RelayCommand(CloseNotificationWindow);
            // Otherwise visibility keeps its default false: with a null key, with no line in
            // Message, or once this key has been dismissed.
            if (_notificationKey != null)
            {
                var contains = NotificationController.ProducGroupNotifications.ContainsKey(_notificationKey);
                if (!String.IsNullOrEmpty(Message)
                    && !contains)
                {
                    IsNotificationVisible = true;
                }
            }
        }

        private void SetNotificationText()
        {
            foreach (var product in _expiringProducts)
            {
                var daysLeft = _subscriptionDaysLeft[product];
                // Past-due products add nothing. Products that CalculateSubscriptionDaysLeft left
                // at 0 match none of the branches below either.
                if (daysLeft >= 0)
                {                  

                    if (product.ActivationStatus == AppActivationStatus.ServerMaintenance &&
                        product.LicenseType == LicenseType.NetworkProduct)
                    {
                        // Only the exact days 30, 14, 1 and 0 add a line, so 13 or 2 days left
                        // adds nothing.
                        if (daysLeft == 30 || daysLeft == 14 || daysLeft == 1 || daysLeft == 0)
                        {
                            Message += String.Format(MuiHelper.TranslateText("notificationMaintenanceEndingShort", "Maintenance of {0} is about to expire in {1} days."), product.Name, daysLeft) + Environment.NewLine;
                        }
                    }                           
                    
                    else if (product.ActivationStatus == AppActivationStatus.ServerSubscription &&
                        product.LicenseType == LicenseType.NetworkProduct)
                    {
                        if (daysLeft == 30 || daysLeft == 14 || daysLeft == 1 || daysLeft == 0)
                        {
                            Message += String.Format(MuiHelper.TranslateText("messageSubscriptionExpiringShort", "Subscription of {0} is about to expire in {1} days."), product.Name, daysLeft) + Environment.NewLine;
                        }
                    }                  

                    else if (product.LicenseType == LicenseType.NetworkService)
                    {
                        if (daysLeft == 30 || daysLeft == 14 || daysLeft == 1 || daysLeft == 0)
                        {
                            var message = String.Format(MuiHelper.TranslateText("messageNetworkExpiringShort", "Network activation service is about to expire in {0} days. "), daysLeft) + Environment.NewLine;
                            // The text names no product, so this keeps one copy when several
                            // network services share the same days left.
                            if (!Message.Contains(message))
                            {
                                Message += message;
                            }
                        }
                    }

                    else if (product.ActivationStatus == AppActivationStatus.ServerTrial &&
                     !_expiringProducts.Any(p => product.Features.All(f =>
                     (p.Features.Any(a => a.Guid == f.Guid) && p.ActivationStatus == AppActivationStatus.ServerSubscription) ||
                    p.ActivationStatus == AppActivationStatus.ServerMaintenance || p.LicenseType == LicenseType.NetworkService)) &&
                    daysLeft <= 3)
                    {
                        // The trial branch takes a trial with 0 to 3 days left unless some listed
                        // product makes all its features pass. A feature passes for a
                        // ServerSubscription product holding a feature with the same Guid, and
                        // every feature passes for any ServerMaintenance or NetworkService
                        // product. One such maintenance or service product therefore hides every
                        // trial line, and a trial with no features never gets one.
                        Message += String.Format(MuiHelper.TranslateText("messageTrialExpiringShort", "Trial of {0} is about to expire in {1} days. "), product.Name, daysLeft) + Environment.NewLine;
                    }
                }
            }
        }


        private void CalculateSubscriptionDaysLeft()
        {
            foreach (var product in _expiringProducts)
            {
                var daysLeft = 0;
                // Network product maintenance counts to MaintenanceValidUntil; subscriptions,
                // trials and network services count to ValidUntil; anything else stays 0.
                if (product.ActivationStatus == AppActivationStatus.ServerMaintenance && product.LicenseType == LicenseType.NetworkProduct)
                {
                    // Math.Round turns 13.6 days into 14, which triggers a line, and 13.4 into 13,
                    // which does not.
                    daysLeft = (int)Math.Round((product.MaintenanceValidUntil - DateTime.Now).TotalDays);
                }
                else if ((product.ActivationStatus == AppActivationStatus.ServerSubscription || product.ActivationStatus == AppActivationStatus.ServerTrial || product.LicenseType == LicenseType.NetworkService))
                {
                    daysLeft = (int)Math.Round((product.ValidUntil - DateTime.Now).TotalDays);
                }

                // Dictionary.Add throws if the same product object is listed twice.
                _subscriptionDaysLeft.Add(product, daysLeft);
            }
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
            // Later instances built with the same product name find this key and stay hidden.
            NotificationController.ProducGroupNotifications.Add(_notificationKey, true);
        }

        private void OpenWebsiteToBuy(object obj)
        {
            HttpLinkLauncher.OpenLink(ThemeManager.GetValue("ShopUrl"));
        }

        #endregion
    }
}
