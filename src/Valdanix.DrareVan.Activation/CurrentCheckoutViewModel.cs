using Valdanix.DockLicensing;
using Valdanix.DrareVan.Activation.Events;
using Valdanix.DrareVan.Activation.NLM;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Mui;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// The network licence checked out (borrowed) from the distributor on this machine, and its return.
    /// </summary>
    public class CurrentCheckoutViewModel : ModelBase, IViewModel
    {
        private IEventAggregator _eventAggregator;

        public CurrentCheckoutViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            Features = new ObservableCollection<string>();
            try
            {
                CurrentCheckoutDetails checkout = SpDistributorDecorator.GetCurrentCheckout();
                if (checkout != null)
                {
                    foreach (string feature in checkout.Features)
                    {
                        Features.Add(feature);
                    }
                    ValidUntil = checkout.ValidUntil;
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:5b2e8f1c-7d43-4a9e-b6c1-0f3d2e8a7c54" + "\nUnexpected error occurred", ex);
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs
                {
                    Message = MuiHelper.TranslateText("messageLicenseServerContactIssue", "There has been an issue contacting your licence server. Please try again. If the problem persists, please contact your system administrator.")
                });
            }

            CheckinCommand = new RelayCommand(CheckinAndClose);
            CloseCommand = new RelayCommand(Close);
        }

        public ObservableCollection<string> Features { get; private set; }

        public DateTime ValidUntil { get; private set; }

        public ICommand CheckinCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Returns the borrowed licence to the distributor.
        /// </summary>
        public void Checkin(object obj)
        {
            try
            {
                SpDistributorDecorator.RelinquishCheckout();
                Features.Clear();
                LoggerInternal.WriteLine("InfoId:8a4c2d7e-1b5f-4e39-9c06-3f7b1a2d5e84\nBorrowed license returned");
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:c7d91e3a-4f28-4b6d-a015-9e2b8c4f1d73" + "\nUnexpected error occurred", ex);
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs
                {
                    Message = MuiHelper.TranslateText("messageLicenseServerContactIssue", "There has been an issue contacting your licence server. Please try again. If the problem persists, please contact your system administrator.")
                });
            }
        }

        private void CheckinAndClose(object obj)
        {
            Checkin(obj);
            _eventAggregator.GetEvent<ReloadActivatedAppsEvent>().Publish();
            Close(obj);
        }

        private void Close(object obj)
        {
            _eventAggregator.GetEvent<OpenActivationViewEvent>().Publish(new OpenActivationViewEventArgs
            {
                ViewModelType = typeof(NLMViewModel)
            });
        }
    }
}
