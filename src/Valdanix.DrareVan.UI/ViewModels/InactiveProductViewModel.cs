/*
 * Shows a product that is not active yet and lets the user start a trial, open activation, manage
 * licenses, buy or install. ContentViewModel decides what the view hosts: either this model or the
 * shared activation model. The trial and activation commands swap it to the activation model, and
 * a failed-trial event swaps it back. Trial and activation are blocked while the update controller
 * reports a critical update, and an update event is published instead. The constructor also sets
 * the product's Date to its newest parsable feature date.
 */
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.UI.Controllers;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Valdanix.DrareVan.UI.ViewModels
{
    public class InactiveProductViewModel : ModelBase, IViewModel
    {
        private IAppRepository _appStoreSource;
        private IEventAggregator _eventAggregator;
        private IActivationViewModel _activationViewModel;
        private ProductModel _currentProduct;
        private IViewModel _contentViewModel;
        /// <summary>
        /// Set to true only by a successful trial event; nothing here resets it.
        /// </summary>
        private bool _activationComplete;

        private DockUpdateController _dockUpdateController;
        public Dispatcher ParentDispatcher { get; set; }

        public ICommand ChangeViewCommand { get; private set; }
        public ICommand StartTrialCommand { get; private set; }
        public ICommand ManageLicensesCommand { get; private set; }
        public ICommand StartActivationCommand { get; private set; }
        public ICommand BuyNowCommand { get; private set; }
        public ICommand InstallCommand { get; private set; }

        public ProductModel CurrentProduct
        {
            get { return _currentProduct; }
            set
            {
                _currentProduct = value;
                OnPropertyChanged(nameof(CurrentProduct));
            }
        }
        public IViewModel ContentViewModel
        {
            get { return _contentViewModel; }
            set
            {
                _contentViewModel = value;
                OnPropertyChanged(nameof(ContentViewModel));
            }
        }

        public bool ActivationComplete
        {
            get { return _activationComplete; }
            set
            {
                _activationComplete = value;
                OnPropertyChanged(nameof(ActivationComplete));
            }
        }

        public IActivationViewModel ActivationViewModel { get { return _activationViewModel; } }

        public InactiveProductViewModel(ProductModel product, DockUpdateController dockUpdateController, IAppRepository appStoreSource, IEventAggregator eventAggregator, IActivationViewModel activationModel)
        {
            _appStoreSource = appStoreSource;
            _eventAggregator = eventAggregator;
            _activationViewModel = activationModel;
            CurrentProduct = product;
            _dockUpdateController = dockUpdateController;

            try
            {
                // Feature dates that fail TryParse are skipped. If none parse, Max throws
                // InvalidOperationException on the empty list, which is caught and logged, leaving
                // Date as it was.
                List<DateTime> allDates = new List<DateTime>();
                foreach (var feature in CurrentProduct.Features)
                {
                    DateTime date;
                    if (DateTime.TryParse(feature.Date, out date))
                        allDates.Add(date);
                }
                // ToShortDateString formats with the current culture, so the stored string depends
                // on the user's locale.
                CurrentProduct.Date = allDates.Max().ToShortDateString();
            }
            catch(Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:cd8fb293bcb7405fac527207c6338515\nUnexpected error occurred", ex);
            }
            // A free product that is not installed goes straight to the activation content;
            // anything else shows this model's own content first.
            if (CurrentProduct.IsFree() && !CurrentProduct.IsInstalled())
            {
                ContentViewModel = _activationViewModel;
            }
            else
            {
                ContentViewModel = this;
            }
            StartTrialCommand = new RelayCommand(OpenTrialForm);
            ChangeViewCommand = new RelayCommand<Type>(GoToAnotherView);
            ManageLicensesCommand = new RelayCommand(ManageLicenses);
            StartActivationCommand = new RelayCommand(ShowActivationField);
            BuyNowCommand = new RelayCommand(OpenWebsiteToBuy);
            InstallCommand = new RelayCommand(InstallCommandExecute);
            // This subscription is how the outcome of a trial started in OpenTrialForm comes back
            // to this model.
            _eventAggregator.GetEvent<TrialCompleteEvent>().Subscribe(OnTrialComplete);
        }

        private void OpenWebsiteToBuy(object obj)
        {
            HttpLinkLauncher.OpenLink(CurrentProduct.BuyAppUrl);
        }

        private void InstallCommandExecute(object obj)
        {
            _eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(new DownloadAndInstallSingleProductEventArgs
            {
                ProductGroup = CurrentProduct,
                ProductName = CurrentProduct.Name,
                ProductGuid = CurrentProduct.Guid
            });
        }

        private void ShowActivationField(object obj)
        {
            // A critical update takes priority: the user is sent to the update prompt and
            // activation does not open.
            if (_dockUpdateController.IsUpdateCritical)
            {
                _eventAggregator.GetEvent<ShowDockUpdateAvailableEvent>().Publish();
                return;
            }
            _activationViewModel.Refresh();
            ContentViewModel = _activationViewModel;
        }

        /// <summary>
        /// The activation model is refreshed before navigating, so whatever view opens next sees
        /// current state.
        /// </summary>
        private void GoToAnotherView(Type type)
        {
            _activationViewModel.Refresh();
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs
            {
                ViewModelType = type
            });
        }

        private void OpenTrialForm(object obj)
        {
            LoggerInternal.WriteLine("INACTIVE PRODUCT: Open trial clicked");
            if (_dockUpdateController.IsUpdateCritical)
            {
                _eventAggregator.GetEvent<ShowDockUpdateAvailableEvent>().Publish();
                return;
            }
            // The content is switched before StartTrial is called, so the activation view is
            // already shown while the trial runs.
            ContentViewModel = _activationViewModel;
            _activationViewModel.StartTrial(CurrentProduct.Name, CurrentProduct.Guid, CurrentProduct.TrialType);
        }

        /// <summary>
        /// Only the Succeeded and Failed statuses change anything; any other status is ignored.
        /// </summary>
        private void OnTrialComplete(TrialCompleteEventArgs args)
        {
            if (args.CompletionStatus == TrialCompletionStatus.Succeeded)
            {
                ActivationComplete = true;
            }
            else if (args.CompletionStatus == TrialCompletionStatus.Failed)
            {
                _eventAggregator.GetEvent<RefreshActivationViewModelEvent>().Publish();
                ContentViewModel = this;
            }
        }

        /// <summary>
        /// The order is refresh, navigate to the activation view, then open license management on
        /// the same shared activation model. GoToAnotherView refreshes once more on the way.
        /// </summary>
        private void ManageLicenses(object obj)
        {
            _activationViewModel.Refresh();
            GoToAnotherView(typeof(ActivationViewModel));
            _activationViewModel.ManageLicenses();
        }
    }
}
