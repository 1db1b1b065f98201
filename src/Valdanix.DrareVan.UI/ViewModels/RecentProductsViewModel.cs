/*
 * Keeps a most-recent-first list of products and persists the order through a repository as
 * entries pairing each app's guid and name with its position. On construction it rebuilds the list
 * from the stored positions, resolves each guid through AppsViewModel, drops products that are not
 * activated or not installed, and writes the pruned order back. Adding moves a known product to
 * the front or inserts a newly resolved one there, and removing deletes the first match. Every
 * change ends by rewriting the stored order, and empty catch blocks swallow all failures.
 */
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Repositories;
using Prism.Events;
using System.Collections.ObjectModel;
using System.Linq;

namespace Valdanix.DrareVan.UI.ViewModels
{
    public class RecentProductsViewModel : ModelBase 
    {
        #region Private Fields
        private IEventAggregator _eventAggregator;
        private IRepository<RecentlyUsedAppsOrderProvider> _recentlyUsedAppsOrderProvider;
        private IActivationViewModel _activationViewModel;
        private AppsViewModel _allAppsViewModel;
        #endregion  
        #region Public Properties
        public ObservableCollection<ProductModel> RecentlyUsedPacks { get; set; }
        #endregion
        #region Constructors
        public RecentProductsViewModel(IEventAggregator eventAggregator, AppsViewModel appsViewModel, IRepository<RecentlyUsedAppsOrderProvider> recentlyUsedAppsOrderProvider, IActivationViewModel activationViewModel)
        {
            _allAppsViewModel = appsViewModel;
            _eventAggregator = eventAggregator;
            _recentlyUsedAppsOrderProvider = recentlyUsedAppsOrderProvider;
            _activationViewModel = activationViewModel;
            RecentlyUsedPacks = new ObservableCollection<ProductModel>();

            // Runs inside the constructor, so the apps view model, repository and activation view
            // model must already be usable when this object is built.
            LoadRecentlyUsedPacks();
        }
        #endregion

        #region Public Methods
        public void AddPackToRecentlyUsedPacks(string packGuid, string packName, string packShortName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(packShortName) && !string.IsNullOrWhiteSpace(packGuid))
                {
                    if (RecentlyUsedPacks == null)
                    {
                        RecentlyUsedPacks = new ObservableCollection<ProductModel>();
                    }

                    // Matches on the incoming guid lowercased, which only finds stored guids that
                    // are already lowercase, or on the short name. Example: with [A, B, C] and C
                    // requested, C sits at index 2 and Move(2, 0) yields [C, A, B].
                    if (RecentlyUsedPacks.Any(p => p.Guid == packGuid.ToLower() || p.AppShortName == packShortName))
                    {
                        ProductModel recentPack = RecentlyUsedPacks.Where(p => p.Guid == packGuid.ToLower() || p.AppShortName == packShortName).FirstOrDefault();
                        int recentPackIndex = RecentlyUsedPacks.IndexOf(recentPack);

                        RecentlyUsedPacks.Move(recentPackIndex, 0);
                    }
                    else
                    {
                        // Unknown products are resolved from the full app list; if nothing
                        // resolves, the list is left unchanged.
                        ProductModel product = _allAppsViewModel.GetProductByName(packGuid, packName, packShortName);
                        if (product is not null)
                        {
                            RecentlyUsedPacks.Insert(0, product);
                        }
                    }
                }

                // Saving happens even when the inputs were blank and nothing changed.
                SaveRecentlyUsedAppsOrderInFile();
            }
            catch
            {
            }
        }

        public void RemovePackFromRecentlyUsedPacks(string packGuid, string packName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(packName) && !string.IsNullOrWhiteSpace(packGuid) && RecentlyUsedPacks != null && RecentlyUsedPacks.Count > 0)
                {
                    // Removal matches on guid or full Name, not on short name as adding does, and
                    // only the first match is removed.
                    if (RecentlyUsedPacks.Any(a => a.Guid == packGuid.ToLower() || a.Name == packName))
                    {
                        ProductModel recentPack = RecentlyUsedPacks.Where(p => p.Guid == packGuid.ToLower() || p.Name == packName).FirstOrDefault();
                        RecentlyUsedPacks.Remove(recentPack);
                    }
                }

                SaveRecentlyUsedAppsOrderInFile();
            }
            catch
            {
            }
        }
        #endregion

        #region Private Methods
        private void LoadRecentlyUsedPacks()
        {
            try
            {
                var recentlyUsedApps = _recentlyUsedAppsOrderProvider.Load().RecentlyUsedApps;
                for (int i = 0; i < recentlyUsedApps.Count; i++)
                {
                    // Picks the entry whose stored position equals i, so positions are expected to
                    // run from 0 to Count-1 as SaveRecentlyUsedAppsOrderInFile writes them. Any
                    // exception here ends loading through the empty catch, which also skips the
                    // pruning and the save.
                    AppNameAndGuid appNameAndGuid = recentlyUsedApps.Where(a => a.Value == i).FirstOrDefault().Key;
                    ProductModel product = _allAppsViewModel.GetProductByName(appNameAndGuid.Guid, null, null);
                    if (product is not null)
                    {
                        RecentlyUsedPacks.Add(product);
                    }
                }

                // Walks backwards so that RemoveAt(i) only shifts items already checked.
                for (int i = RecentlyUsedPacks.Count - 1; i >= 0; i--)
                {
                    // Activation status is refreshed on each product before IsAnyActivated reads
                    // it.
                    _activationViewModel.SetAppActivationStatus(RecentlyUsedPacks[i]);
                    if (!RecentlyUsedPacks[i].IsAnyActivated() || !RecentlyUsedPacks[i].IsInstalled())
                    {
                        RecentlyUsedPacks.RemoveAt(i);
                    }
                }

                SaveRecentlyUsedAppsOrderInFile();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reloads the stored object, clears its entries and re-adds one per list item with its
        /// index as the position. Example: [C, A, B] is written as C 0, A 1, B 2.
        /// </summary>
        private void SaveRecentlyUsedAppsOrderInFile()
        {
            try
            {
                var recentlyUsedAppsProvider = _recentlyUsedAppsOrderProvider.Load();

                recentlyUsedAppsProvider.RecentlyUsedApps.Clear();
                for (int i = 0; i < RecentlyUsedPacks.Count; i++)
                {
                    recentlyUsedAppsProvider.RecentlyUsedApps.Add(new AppNameAndGuid(RecentlyUsedPacks[i].Guid, RecentlyUsedPacks[i].Name), i);
                }
                _recentlyUsedAppsOrderProvider.Save(recentlyUsedAppsProvider);
            }
            catch
            {
            }
        }
        #endregion
    }
}
