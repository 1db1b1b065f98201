using Valdanix.DockLicensing;
using Valdanix.DrareVan.Activation.Events;
using Valdanix.DrareVan.Activation.Services;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Mui;
using Prism.Events;
using Sp.Agent.Distributor;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Borrowing a network licence: the checkouts the distributor offers now, one of them acquired until a chosen date.
    /// </summary>
    public class AvailableCheckoutsViewModel : ModelBase, IViewModel
    {
        #region Fields

        private IEventAggregator _eventAggregator;
        private ProductModel _productToBorrow;
        private AvailableCheckoutDetails _selectedCheckout;
        private DateTime _checkoutUntil = DateTime.Today.AddDays(1);

        #endregion

        /// <summary>
        /// Borrowing started from a product page: the checkout holding the product's features is preselected.
        /// </summary>
        public AvailableCheckoutsViewModel(IEventAggregator eventAggregator, ProductModel productToBorrow)
        {
            _eventAggregator = eventAggregator;
            _productToBorrow = productToBorrow;
            Initialize();
            try
            {
                if (productToBorrow != null && AvailableCheckouts.Any())
                {
                    var features = productToBorrow.GetSingleApps().Select(f => f.AppShortName).ToList();
                    SelectedCheckout = new AvailableCheckoutFinder().FindMatchingCheckout(features, AvailableCheckouts.ToList());
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:0e6a3b9d-52c4-4f81-a7e2-6d1c9b8f3a45" + "\nUnexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Borrowing started from the network licence manager.
        /// </summary>
        public AvailableCheckoutsViewModel(IEventAggregator eventAggregator, IAllAppsRepository allAppsRepo)
        {
            _eventAggregator = eventAggregator;
            Initialize();
        }

        #region Properties

        public ObservableCollection<AvailableCheckoutDetails> AvailableCheckouts { get; private set; }

        public AvailableCheckoutDetails SelectedCheckout
        {
            get { return _selectedCheckout; }
            set
            {
                _selectedCheckout = value;
                if (_selectedCheckout != null && CheckoutUntil > _selectedCheckout.AvailableUntil)
                {
                    CheckoutUntil = _selectedCheckout.AvailableUntil;
                }
                OnPropertyChanged(nameof(SelectedCheckout));
            }
        }

        public DateTime CheckoutUntil
        {
            get { return _checkoutUntil; }
            set
            {
                _checkoutUntil = value;
                OnPropertyChanged(nameof(CheckoutUntil));
            }
        }

        public RelayCommandWithRS BorrowCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        #endregion

        #region Methods

        private void Initialize()
        {
            AvailableCheckouts = new ObservableCollection<AvailableCheckoutDetails>();
            BorrowCommand = new RelayCommandWithRS(Borrow, CanBorrow);
            CancelCommand = new RelayCommand(Close);
            try
            {
                foreach (AvailableCheckoutDetails checkout in SpDistributorDecorator.GetAvailableCheckouts())
                {
                    AvailableCheckouts.Add(checkout);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:4d8f2a61-9c3e-4b07-8e5a-b2c7d1f06e39" + "\nUnexpected error occurred", ex);
                ShowError(MuiHelper.TranslateText("messageLicenseServerContactIssue", "There has been an issue contacting your licence server. Please try again. If the problem persists, please contact your system administrator."));
            }
        }

        private bool CanBorrow(object obj)
        {
            return SelectedCheckout != null && CheckoutUntil > DateTime.Now;
        }

        private void Borrow(object obj)
        {
            if (CheckoutUntil > SelectedCheckout.AvailableUntil)
            {
                ShowError(MuiHelper.TranslateText("messageToLongCheckoutDateSelectionIssue", "The selected date is later than the checkout is available. Please select an earlier date."));
                return;
            }

            try
            {
                SpDistributorDecorator.AcquireCheckout(SelectedCheckout.Id, CheckoutUntil);
                LoggerInternal.WriteLine("InfoId:e2b7c904-3a1d-4f6e-8b52-7c9d0a4e1f36\nNetwork license borrowed until " + CheckoutUntil);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:7a3e9c15-d0b4-4e2f-96a8-2b5c1e7d4f08" + "\nUnexpected error occurred", ex);
                Exception reason = ex.InnerException ?? ex;
                if (reason is NoLongerAvailableException)
                {
                    ShowError(MuiHelper.TranslateText("messageCheckoutIsNoLongerAvailable", "The requested checkout is no longer available. Please refresh the list above and select another available checkout."));
                }
                else if (reason is DistributorIntegrityException)
                {
                    ShowError(MuiHelper.TranslateText("messageLicenseServerItegrityIssue", "We have detected an integrity issue with your licence server. Please contact your system administrator."));
                }
                else if (reason is DistributorRequestException)
                {
                    ShowError(MuiHelper.TranslateText("messageLicenseServerContactIssue", "There has been an issue contacting your licence server. Please try again. If the problem persists, please contact your system administrator."));
                }
                else
                {
                    ShowError(string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), reason.Message));
                }
                return;
            }

            _eventAggregator.GetEvent<ReloadActivatedAppsEvent>().Publish();
            _eventAggregator.GetEvent<OpenNlmWindow>().Publish();
            Close(null);
        }

        private void Close(object obj)
        {
            _eventAggregator.GetEvent<ShowNlmMainViewEvent>().Publish();
            if (_productToBorrow != null)
            {
                _eventAggregator.GetEvent<CloseLicenseBorrowingEvent>().Publish();
            }
            else
            {
                _eventAggregator.GetEvent<OpenActivationViewEvent>().Publish(new OpenActivationViewEventArgs
                {
                    ViewModelType = typeof(NLM.NLMViewModel)
                });
            }
        }

        private void ShowError(string message)
        {
            _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs { Message = message });
        }

        #endregion
    }
}
