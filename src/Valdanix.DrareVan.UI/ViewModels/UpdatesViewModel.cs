/*
 * Builds the list of pending updates and turns user requests into events. The list holds a
 * synthetic dock entry when DockUpdateController reports a newer dock, followed by each RevitPack
 * product that needs an update and is either activated, or free and installed. Requests are routed
 * by type, and a critical dock update takes priority over pack updates. Each request is followed
 * by a reload of the store and app lists and a rebuild of this list.
 */
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Data.Repositories;
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.DTO;
using Valdanix.DrareVan.UI.Controllers;
using Prism.Events;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System;

namespace Valdanix.DrareVan.UI.ViewModels
{
    public class UpdatesViewModel : ModelBase, IViewModel
    {
        #region Private Fields
        private IEventAggregator _eventAggregator;
        private IActivationViewModel _activationViewModel;
        private DockUpdateController _dockUpdateController;
        private AppsViewModel _appsViewModel;
        private IAppRepository _appStoreRepo;
        private IAllAppsRepository _allAppsRepository;
        #endregion 
        #region Public Properties
        public Dispatcher ParentDispatcher { get; set; }

        public ICommand ChangeViewCommand { get; private set; }
        public ICommand RefreshUpdateListCommand { get; private set; }
        public RelayCommand<ProductModel> UpdateCommand { get; private set; }
        public RelayCommandWithRS UpdateAllCommand { get; private set; }
        public ObservableCollection<ProductModel> AppsWithUpdates { get; private set; }

        #endregion

        #region Constructors
        public UpdatesViewModel(IEventAggregator eventAggregator, AppsViewModel appsViewModel, IActivationViewModel activationViewModel, DockUpdateController dockUpdateController, IAppRepository appStoreRepo, IAllAppsRepository allAppsRepository)
        {
            _appsViewModel = appsViewModel;
            _eventAggregator = eventAggregator;
            _activationViewModel = activationViewModel;
            _dockUpdateController = dockUpdateController;
            _appStoreRepo = appStoreRepo;
            _allAppsRepository = allAppsRepository;

            AppsWithUpdates = new ObservableCollection<ProductModel>();

            // Fills the list before the commands exist, so CanUpdateAll sees the initial count as
            // soon as UpdateAllCommand is queried.
            GetProdutsToBeUpdated();

            ChangeViewCommand = new RelayCommand<Type>(GoToAnotherView);
            UpdateCommand = new RelayCommand<ProductModel>(StartUpdate);
            UpdateAllCommand = new RelayCommandWithRS(UpdateAll, CanUpdateAll);
            RefreshUpdateListCommand = new RelayCommand(RefreshUpdateListCommandExecute);
        }

        #endregion     

        #region Private Methods
        /// <summary>
        /// Update all is offered only while the list has at least one entry, dock or pack.
        /// </summary>
        private bool CanUpdateAll(object obj)
        {
            return AppsWithUpdates.Count > 0;
        }


        private void GetProdutsToBeUpdated()
        {
            //Checks for Dock update
            if (_dockUpdateController.DockUpdateAvailable)
            {
                DockModel dock = _dockUpdateController.LatestDock;
                // The dock is wrapped in a ProductModel of type Dock so it sits in the same list
                // as the packs. StartUpdate and UpdateAll route on that Type.
                ProductModel appToUpdate = new();

                appToUpdate.Name = dock.Name;
                appToUpdate.Size = ProductModel.ConvertToMb(dock.Size);
                appToUpdate.Date = ProductModel.ConvertUnixTimeStampToDate(dock.Date).ToShortDateString();
                appToUpdate.Version = dock.Version;
                appToUpdate.Type = ProductType.Dock;
                appToUpdate.Changelog = dock.Changelog;

                AppsWithUpdates.Add(appToUpdate);
            }

            //Checks for new version of the packs
            var products = _appsViewModel.AllProducts.Where(
                p => p.NeedsUpdate() && p.Type == ProductType.RevitPack);
            // The filter is evaluated lazily here and keeps only RevitPack products whose
            // NeedsUpdate is true.
            foreach (var product in products)
            {
                _activationViewModel.SetAppActivationStatus(product);
                // && binds tighter than ||, so this reads as activated, or free and installed. An
                // activated pack qualifies even when not installed, but a free uninstalled one
                // does not.
                if (product.IsAnyActivated() || product.IsFree() && product.IsInstalled())
                {
                    //Calculate package total size
                    product.Size = product.Features
                        .Where(f => f.NeedsUpdate())
                        .Select(s => s.Size).Sum();

                    // Size has just been replaced with the summed sizes of the features that need
                    // updating. For example, features of 12, 30 and 5 where only the first two
                    // need it give 42.
                    AppsWithUpdates.Add(product);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event invoker for the ChangeView event.
        /// </summary>
        /// <param name="viewType">ViewModel type we want to navigate to.</param>
        private void GoToAnotherView(Type viewType)
        {
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = viewType });
        }

        private void StartUpdate(ProductModel product)
        {
            // A critical dock update blocks pack updates, so a pack request then only shows the
            // dock update prompt. A dock entry always reaches the dock download branch, and any
            // other product is published on its own.
            if (_dockUpdateController.IsUpdateCritical && product.Type is not ProductType.Dock)
            {
                _eventAggregator.GetEvent<ShowDockUpdateAvailableEvent>().Publish();
            }
            else if (product.Type is ProductType.Dock)
            {
                _eventAggregator.GetEvent<DownloadAndInstallDockUpdate>().Publish();
            }
            else
            {
                _eventAggregator.GetEvent<StartUpdateEvent>().Publish(new StartUpdateEventArgs { ProductToUpdate = product });
            }
            // The list is rebuilt right after publishing, whatever the subscribers did.
            RefreshUpdateListCommandExecute(null);
        }

        private void UpdateAll(object obj)
        {
            // While the dock is in the list, only the dock update is published and the packs wait.
            // With a critical update but no dock entry, the prompt is shown instead. Otherwise all
            // entries go out in one event as a copied list, which the Clear done by the refresh
            // below does not affect.
            if (_dockUpdateController.IsUpdateCritical && !AppsWithUpdates.Any(a => a.Type is ProductType.Dock))
            {
                _eventAggregator.GetEvent<ShowDockUpdateAvailableEvent>().Publish();
            }
            else if (AppsWithUpdates.Any(a => a.Type is ProductType.Dock))
            {
                _eventAggregator.GetEvent<DownloadAndInstallDockUpdate>().Publish();
            }
            else
            {
                _eventAggregator.GetEvent<StartUpdateEvent>().Publish(new StartUpdateEventArgs { ProductsToUpdate = AppsWithUpdates.ToList() });
            }

            RefreshUpdateListCommandExecute(null);
        }

        private void RefreshUpdateListCommandExecute(object obj)
        {
            // The hard reload runs only for the StoreAppsRepository implementation; other
            // repositories are used as they are.
            if (_appStoreRepo is StoreAppsRepository appsRepository)
            {
                appsRepository.HardAppStoreReload();
            }
            _appsViewModel.ResetAppProductsList();
            _appsViewModel.LoadAllAppsView();

            if (_allAppsRepository is AllAppsRepository appsRepo)
            {
                appsRepo.GetAllProducts();
            }

            // Cleared and rebuilt, so the dock entry reappears only while the controller still
            // reports an update.
            AppsWithUpdates.Clear();
            GetProdutsToBeUpdated();
        }

        #endregion
    }
}
