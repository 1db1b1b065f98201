/*
 * Builds the store product catalog from a remote source and caches it both in this instance
 * (_allProducts) and in the shared RepositoryOptionProvider.AppsStore. GetAllProducts checks the
 * shared cache, then the instance list, and fetches only when both are empty.
 * GetAllProductsInternal turns every source description into a ProductModel and wraps each
 * childless one as an AppModel. It then gives single products their feature apps and finally
 * assembles product groups from products already built. HardAppStoreReload empties both caches
 * before rebuilding, while Reload fetches only when nothing is cached.
 */
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Models;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Models.DTO;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Valdanix.DrareVan.Mui;

namespace Valdanix.DrareVan.Data.Repositories
{
    public class StoreAppsRepository : IAppRepository
    {
        private IAppStoreSourceRepository _appStoreSourceRep;
        /// <summary>
        /// Returns the instance list itself, not a copy. Callers see items added later, but after
        /// HardAppStoreReload replaces the field, an enumerable obtained earlier still points at
        /// the old list.
        /// </summary>
        public IEnumerable<ProductModel> AllProducts { get { return _allProducts; } }
        private List<ProductModel> _allProducts = new List<ProductModel>();

        public RepositoryType RepositorySource { get; } = RepositoryType.Web;

        public StoreAppsRepository() { _appStoreSourceRep = new AppSourceRepsitory(); }
        public IEnumerable<ProductModel> GetAllProducts()
        {
            // The shared cache wins over this instance's list, so products that any code placed in
            // AppsStore are reused without a server call. An empty list counts as not loaded.
            if (RepositoryOptionProvider.AppsStore != null && RepositoryOptionProvider.AppsStore.Any())
            {
                return RepositoryOptionProvider.AppsStore;
            }

            if (_allProducts.Count == 0)
            {
                 // Both caches are empty, so fetch and publish the result to the shared cache. A
                 // failed fetch returns an empty list, which the next call treats as not loaded
                 // and retries.
                 return RepositoryOptionProvider.AppsStore = GetAllProductsInternal();               
            }

            // Reached when the shared cache is null or empty but this instance still holds
            // products; they are published again for other readers.
            RepositoryOptionProvider.AppsStore = _allProducts;
            return  _allProducts;
        }

        public void Reload()
        {
            try
            {
                LoggerInternal.WriteLine("MessageId:e832bbeb89b54e369b28cf124e654501\nDowloadedApps list\nReloading - Calling GetAllProductsInternal()");
                // The result is discarded; the call matters only because it fills _allProducts. It
                // returns early when either cache has items, so Reload never replaces loaded data
                // and never sets AppsStore.
                _ = GetAllProductsInternal();
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:e22cd82b86d44cd48cfbc28b39bb8175\nUnexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Hard reload, i.e. clear all products from list and repopulate all from server
        /// </summary>
        public void HardAppStoreReload()
        {
            try
            {
                LoggerInternal.WriteLine("MessageId:eeb18436-b054-425a-bd8f-63fcb417c1d8\nHardReload Calling");
                _allProducts = new List<ProductModel>();
                // AppsStore must be null before the rebuild, otherwise GetAllProductsInternal
                // would return the shared cache instead of fetching.
                RepositoryOptionProvider.AppsStore = null;
                RepositoryOptionProvider.AppsStore = GetAllProductsInternal();
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:e22cd82b86d44cd48cfbc28b39bb8175\nUnexpected error occurred", ex);
            }
        }

        private IEnumerable<ProductModel> GetAllProductsInternal()
        {
            LoggerInternal.WriteLine("InfoId:f36c3a94-62f0-440f-b22f-550ff55034cc\nExtracting products from server");

            if (_allProducts.Any())
            {
                return _allProducts;
            }

            if (RepositoryOptionProvider.AppsStore != null && RepositoryOptionProvider.AppsStore.Any())
            {
                return RepositoryOptionProvider.AppsStore;
            }

            _allProducts.Clear();

            // Products are built in a local list and copied to _allProducts only after both passes
            // finish. If an exception interrupts the build, _allProducts stays empty while the
            // partial local list is still returned.
            List<ProductModel> allProducts = new List<ProductModel>();

            try
            {
                AppStoreSource appsSource = _appStoreSourceRep.GetAppStoreSource();
                #region Get app list and set in to AppsStore
                if (appsSource != null)
                {
                    var productsFromSource = appsSource.Products;

                    if (productsFromSource != null)
                    {
                        // Only models without child Products become AppModels; that pool is where
                        // feature ids and single-app products are looked up.
                        IEnumerable<ProductModel> productModels = GetProductModels(productsFromSource);
                        IEnumerable<AppModel> appModels = GetAllApps(productModels);

                        // get all single apps e.g. apps without products and add to allProducts
                        #region Products that are single apps e.g. are not contained within product groups or other products
                        var singleApps = productModels.Where(p => p.Type == ProductType.Product);

                        foreach (var product in singleApps)
                        {
                            var productDescription = productsFromSource.Where(p => p.Guid == product.Guid).FirstOrDefault();

                            if (product.Type == ProductType.Product)
                            {
                                // Feature ids are lowercased before comparing, but app Guids are
                                // not. So a feature "ABC" matches an app with Guid "abc" and not
                                // one with Guid "ABC".
                                if (productDescription.Features.Count > 0)
                                {
                                    var neededAppsForProduct = appModels.Where(a => productDescription.Features.Any(n => n.ToLower() == a.Guid)).ToList();
                                    UpdateProduct(product, neededAppsForProduct);

                                    allProducts.Add(product);
                                }
                                else
                                {
                                    //  app with product element is also product
                                    var app = appModels.Where(a => a.Guid == product.Guid).FirstOrDefault();
                                    // A product with no feature list is treated as an app of
                                    // itself. The AppModel with the same Guid is wrapped in a
                                    // fresh ProductModel, which is added in place of the original
                                    // model.
                                    var productFromApp = CreateProductFromSingleApp(app);

                                    allProducts.Add(productFromApp);
                                }
                                #endregion
                            }
                        }
                        #region Products that are groups
                        // Groups are handled after all single products so their members can be
                        // found in allProducts. A group can pick up a group processed before it,
                        // but not one processed after.
                        foreach (var productGroup in productModels.Where(p => p.Type == ProductType.ProductGroup))
                        {
                            allProducts.RemoveAll(p => p.Guid == productGroup.Guid);
                            var productDescription = productsFromSource.Where(t => t.Guid == productGroup.Guid).FirstOrDefault();

                            foreach (var productId in productDescription.Products)
                            {
                                // Member ids are lowercased before matching; ids with no built
                                // product are skipped. Members also stay in the top-level list.
                                var groupProduct = allProducts.Where(a => a.Guid == productId.ToLower()).FirstOrDefault();

                                if (groupProduct != null)
                                {
                                    productGroup.Products.Add(groupProduct);


                                }
                            }
                            allProducts.Add(productGroup);
                        }
                        #endregion
                    }
                    _allProducts.AddRange(allProducts);
                }
                #endregion
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:a7013819f8784230b5ada6df8c3d1b9c\nUnexpected error occurred", ex);
            }

            return allProducts;

        }
        private IEnumerable<AppModel> GetAllApps(IEnumerable<ProductModel> productModels)
        {
            if (productModels != null)
            {
                var singleApps = productModels.Where(p => p.Products.Count == 0).ToList();

                List<AppModel> allApps = new List<AppModel>();

                foreach (var productModel in singleApps)
                {
                    var appModel = new AppModel(productModel);
                    allApps.Add(appModel);
                }

                return allApps;
            }
            return null;
        }

        private IEnumerable<ProductModel> GetProductModels(IEnumerable<ProductDescription> productsFromSource)
        {
            if (productsFromSource != null)
            {

                var productModels = new List<ProductModel>();

                foreach (var productDesc in productsFromSource)
                {
                    var productModel = new ProductModel(productDesc);
                    productModels.Add(productModel);
                }

                return productModels;
            }
            return null;
        }

        /// <summary>
        /// Appends the apps to the product's features and adds their sizes to the product size. The
        /// date becomes the latest parseable date among all features, including ones already
        /// present; if none parse under the current culture, Date is left unchanged.
        /// </summary>
        private void UpdateProduct(ProductModel product, List<AppModel> apps)
        {
            product.Features.AddRange(apps);
            apps.ForEach(a => { product.Size += a.Size; });

            List<DateTime> dates = new List<DateTime>();

            foreach (var app in product.Features)
            {
                if (DateTime.TryParse(app.Date, out var date)) // filter incorrect dates e.g. now on server all xx.xx.xxxx
                {
                    dates.Add(date);
                }
            }

            if (dates.Count != 0)
            {
                var maxDate = dates.Max();
                product.Date = maxDate.ToShortDateString();
            }
        }

        /// <summary>
        /// Copies the app's metadata into a new ProductModel and forces its type to
        /// ProductType.Product. The app records the new product's name and becomes its only
        /// feature.
        /// </summary>
        public ProductModel CreateProductFromSingleApp(AppModel appModel)
        {
            var product = new ProductModel();

            product.Guid = appModel.Guid;
            product.Name = appModel.Name;
            product.AppShortName = appModel.AppShortName;
            product.ShortDescription = appModel.ShortDescription;
            product.TrialType = appModel.TrialType;
            product.Code = appModel.Code;
            product.Type = ProductType.Product;
            product.Description = appModel.Description;
            product.Version = appModel.Version;
            product.IconUrl = appModel.IconUrl;
            product.BuyAppUrl = appModel.BuyAppUrl;
            product.WhatsNewUrl = appModel.WhatsNewUrl;
            product.HelpUrl = appModel.HelpUrl;
            product.AboutProductUrl = appModel.AboutProductUrl;
            product.Date = appModel.Date;
            product.ProductCommerceType = appModel.AppCommerceType;
            product.InstallerUrl = appModel.InstallerUrl;
            product.IsRootProduct = appModel.IsRoot;
            appModel.BelongsToProducts.Add(product.Name);

            product.Features.Add(appModel);

            return product;
        }
    }
}
