/*
 * Merges the products of several app repositories into one cached list and answers lookups against
 * it. GetAllProducts reloads every inner repository, hands them to the merger, sets Version to "-"
 * on apps and multi-feature bundles, and then replaces the contents of _allProducts. The
 * AllProducts property serves that cache and rebuilds it whenever it is empty. Reload and the
 * lookup methods all go through this path, and failures are logged rather than thrown.
 */
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Data.Repositories.Interfaces;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Services.Logger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Data.Repositories
{
    /// <summary>
    /// Repository for all apps (merges all app repositories)
    /// </summary>
    public class AllAppsRepository : IAllAppsRepository, IAppRepository
    {
        /// <summary>
        /// Inner repositories that are reloaded and merged. A null or empty list makes
        /// GetAllProducts return an empty result.
        /// </summary>
        private List<IAppRepository> _appRepos;
        private IRepositoryMerger _repoMerger;
        /// <summary>
        /// Cache of the last successful merge. Its contents are replaced in place, so the instance
        /// created in the constructor is kept for the object's lifetime.
        /// </summary>
        private List<ProductModel> _allProducts;

        /// <summary>
        /// Type of repository
        /// </summary>
        public RepositoryType RepositorySource { get; }

        /// <summary>
        /// Constructor with specific appRepos and merger
        /// </summary>
        /// <param name="appRepos">The appRepos.</param>
        /// <param name="repositoryMerger"></param>
        public AllAppsRepository(List<IAppRepository> appRepos, IRepositoryMerger repositoryMerger)
        {
            _appRepos = appRepos;
            _repoMerger = repositoryMerger;
            _allProducts = new List<ProductModel>();
        }

        public IEnumerable<ProductModel> AllProducts
        {
            get
            {
                // An empty cache counts as not loaded. If a merge yields no products, every read
                // of AllProducts triggers a full reload again.
                if (_allProducts.Count == 0)
                {
                    LoggerInternal.WriteLine("MessageId:721eb404581a4a5cb13413b58b5f4e14\ncondition (_allProducts.Count == 0\nGetAllProducts() called");
                    return GetAllProducts();
                }
                else
                {
                    return _allProducts;
                }
            }
        }

        /// <summary>
        /// Refresh all repos.
        /// </summary>
        public void Reload()
        {
            LoggerInternal.WriteLine("MessageId:3e00003e28c84338b7c0487c200bb7f6\nreload all Products called");
            GetAllProducts();
        }

        /// <summary>
        /// Returns all Apps of a specific feature
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public List<AppModel> GetAppsByAppShortName(string feature)
        {
            var result = new List<AppModel>();
            try
            {
                // The single feature is wrapped in a one-item list for the plural extension. Any
                // exception is logged and the empty result list is returned.
                return AllProducts?.GetAppsByAppShortNames(new List<string> { feature }) ?? new List<AppModel>();
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:00a6eaec9d984fd5a6b6b86a2d88f4b2\nUnexpected error occurred", ex);
            }
            return result;
        }

        /// <summary>
        /// Get all products
        /// </summary>
        /// <returns>A list of all products</returns>
        public IEnumerable<ProductModel> GetAllProducts()
        {
            try
            {
                LoggerInternal.WriteLine("MessageId:43c4f60ceabc416cad4e8d9e88548d06\nCalling GetAllProducts()\nReloading repositories count: " + (_appRepos?.Count.ToString() ?? "null"));
                // When there are no repositories, the cache is left untouched and the fallback
                // below returns a new empty list.
                if (_appRepos?.Any() == true)
                {
                    //Reload all repositories
                    foreach (IAppRepository appRepo in _appRepos)
                    {
                        appRepo.Reload();
                    }
                    //Merge all repositories
                    var allProducts = new List<ProductModel>(_repoMerger.MergeProductLists(_appRepos));
                    foreach (var product in allProducts)
                    {
                        // && binds tighter than ||, so the test reads (Bundle with more than one
                        // feature) or App. For example, a Bundle with 2 features gets "-", while a
                        // Bundle with 1 feature keeps its version.
                        if (product.Type == ProductType.Bundle && product.Features.Count > 1 || product.Type == ProductType.App)
                        {
                            product.Version = "-";
                        }
                    }
                    // Clearing and refilling happen only after the merge succeeds. An exception
                    // thrown earlier leaves the previous cache as it was.
                    _allProducts.Clear();
                    _allProducts.AddRange(allProducts);
                    LoggerInternal.WriteLine($"MessageId:c07633d8-5cc4-4e22-aed7-855bd9e7ca36\nCalling GetAllProducts()\nreturning allProducts count: {allProducts.Count}");
                    // The caller receives the local list rather than _allProducts itself, so
                    // changes made to the cache later do not alter this result.
                    return allProducts;
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:87abb4b0a8114cc2900eccdf401cf9be\nUnexpected error occurred", ex);
            }
            LoggerInternal.WriteLine("ErrId:42a957d1492c42b1a8f7e2f496154607\nCalling GetAllProducts()\nreturning allProducts count=0");
            return new List<ProductModel>();
        }

        /// <summary>
        /// Return specific product
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ProductModel GetProductByName(string guid, string name, string shortName)
        {
            ProductModel product = null;
            // Lookup order is guid, then short name, then name. Each step runs only if the
            // previous one found nothing, and null is returned when none match.
            if (!string.IsNullOrWhiteSpace(guid))
            {
                // Only the given guid is lowercased before it is compared with the product's Guid.
                // Each AllProducts access may trigger a reload if the cache is empty.
                product = AllProducts.Where(a => a.Guid == guid.ToLower()).FirstOrDefault();
            }
            product ??= AllProducts.Where(a => a.AppShortName == shortName).FirstOrDefault();
            product ??= AllProducts.Where(a => a.Name == name).FirstOrDefault();
            return product;
        }
    }
}
