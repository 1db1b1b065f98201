using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Models.ExtensionMethods
{
    /// <summary>
    /// Custom equality comparer for AppModel to identify unique apps by their GUID.
    /// </summary>
    public class AppModelEqualityComparer : IEqualityComparer<AppModel>
    {
        /// <summary>
        /// Determines whether two AppModel objects are equal by comparing their GUIDs.
        /// </summary>
        /// <param name="app1">First AppModel.</param>
        /// <param name="app2">Second AppModel.</param>
        /// <returns>True if AppModels are equal; otherwise, false.</returns>
        public bool Equals(AppModel app1, AppModel app2)
        {
            if (app1 == null && app2 == null)
                return true;
            if (app1 != null && app2 != null)
            {
                return app1?.Guid == app2?.Guid;
            }

            return false;
        }
        /// <summary>
        /// Returns a hash code for the specified object based on its GUID.
        /// </summary>
        /// <param name="app">AppModel object.</param>
        /// <returns>Hash code value for the object.</returns>
        public int GetHashCode(AppModel app)
        {
            return app?.Guid.GetHashCode() ?? -1;
        }
    }

    /// <summary>
    /// Extension methods for collections of ProductModel to help extract single Apps,
    /// map by app short names, and perform various filtering operations.
    /// </summary>
    public static class ProductModelExtensions
    {
        /// <summary>
        /// Gets all single apps from the given product and its nested sub-products.
        /// </summary>
        /// <param name="product">Root product instance.</param>
        /// <param name="onlyCommercial">If true, returns only commercial apps (excluding Free and ThirdPartyActivation).</param>
        /// <returns>List of AppModel instances.</returns>
        public static List<AppModel> GetSingleApps(this ProductModel product, bool onlyCommercial = false)
        {

            return GetSingleApps(new List<ProductModel>() { product }, onlyCommercial);
        }

        /// <summary>
        /// Gets all single apps from a collection of products including nested sub-products.
        /// </summary>
        /// <param name="products">Root products collection.</param>
        /// <param name="onlyCommercial">If true, returns only commercial apps (excluding Free and ThirdPartyActivation).</param>
        /// <returns>List of AppModel instances.</returns>
        public static List<AppModel> GetSingleApps(this IEnumerable<ProductModel> products, bool onlyCommercial = false)
        {
            var foundApps = new List<AppModel>();

            try
            {
                if (products.Any())
                {
                    foreach (var product in products)
                    {
                        if (product.Features?.Count > 0)
                        {
                            foundApps.AddRange(product.Features);
                        }

                        if (product.Products?.Count > 0)
                        {
                            foreach (var subProduct in product.Products)
                            {
                                if (subProduct.Features?.Count > 0)
                                {
                                    foundApps.AddRange(subProduct.Features);
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            if (onlyCommercial && foundApps != null)
                foundApps = foundApps.FindAll(a => a.AppCommerceType != AppCommercialType.Free
                    && a.AppCommerceType != AppCommercialType.ThirdPartyActivation);

            // Distinct is a Linq library method, we need to pass here custom comparer
            return foundApps.Distinct(new AppModelEqualityComparer()).ToList();
        }

        /// <summary>
        /// Gets all apps from the collection of products that match the given list of app short names.
        /// </summary>
        /// <param name="products">Root products collection.</param>
        /// <param name="licenseFeatures">List of licensed app short names.</param>
        /// <returns>List of matching AppModel instances.</returns>
        public static List<AppModel> GetAppsByAppShortNames(this IEnumerable<ProductModel> products, IEnumerable<string> licenseFeatures)
        {
            var foundApps = new List<AppModel>();

            try
            {
                if (products.Any())
                {
                    foreach (var licenseFeature in licenseFeatures)
                    {
                        foreach (var product in products)
                        {
                            if (product.Features?.Count > 0)
                            {
                                try
                                {
                                    foundApps.AddRange(product.Features.FindAll(f => f.AppShortNameInternal?.ToLower() == licenseFeature.ToLower()));
                                }
                                catch { }
                            }

                            if (product.Products?.Count > 0)
                            {
                                foreach (var subProduct in product.Products)
                                {
                                    if (subProduct.Features?.Count > 0)
                                    {
                                        foundApps.AddRange(subProduct.Features.FindAll(f => f.AppShortNameInternal?.ToLower() == licenseFeature.ToLower()));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            // Distinct is a Linq library method, we need to pass here custom comparer
            return foundApps.Distinct(new AppModelEqualityComparer()).ToList();
        }

        /// <summary>
        /// Gets products from the list that contain apps matching the given app short name features.
        /// Optionally includes apps not found within any product.
        /// </summary>
        /// <param name="products">Root products collection.</param>
        /// <param name="features">List of app short names to search for.</param>
        /// <param name="includeNotFoundApps">If true, includes placeholder products for apps not found.</param>
        /// <returns>List of products containing the specified features.</returns>
        public static List<ProductModel> GetProductsByAppShortNames(this IEnumerable<ProductModel> products, IEnumerable<string> features, bool includeNotFoundApps = false)
        {
            var rootProductsByFeatures = new List<ProductModel>();

            try
            {
                var sortedProducts = products.OrderBy(x => x.AppShortName).ToList();

                var apps = GetAppsByAppShortNames(products, features);

                var notFoundApps = features.ToList().FindAll(f => !apps.Any(a => a.AppShortNameInternal.ToLower() == f.ToLower()));

                if (apps?.Count > 0)
                {
                    #region Find start product if we have root product with exact Revit tool name
                    // find root product which contains the same single apps as in license key
                    foreach (var rootProduct in products.Where(p => p.IsRootProduct))
                    {
                        var productApps = rootProduct.GetSingleApps(true);

                        if (productApps != null && productApps.Count > 0)
                        {
                            // product contains exact apps from license key
                            if (productApps.All(f => apps.Any(app => app.Guid == f.Guid)))
                            {
                                rootProductsByFeatures.Add(rootProduct);
                            }
                        }
                    }

                    // find if we still have apps which are not connected to Revit tools directly
                    if (apps.Count > 0)
                    {
                        var Products = products.ToList().FindAll(p => p.IsRootProduct && !rootProductsByFeatures.Any(x => x.Guid == p.Guid));

                        List<ProductModel> matchedproducts = new List<ProductModel>();

                        foreach (var product in Products)
                        {
                            var productApps = product.GetSingleApps(true);

                            if (productApps != null && productApps.Count > 0)
                            {
                                if (productApps.Any(f => apps.Any(a => a.Guid == f.Guid)))
                                {
                                    matchedproducts.Add(product);
                                }
                            }
                        }

                        if (matchedproducts.Count > 0)
                            rootProductsByFeatures.AddRange(matchedproducts);
                    }

                    if (rootProductsByFeatures.Count > 0)
                    {
                        var foundAppsInRootProducts = GetSingleApps(rootProductsByFeatures, onlyCommercial: true);

                        apps.RemoveAll(a => foundAppsInRootProducts.Any(x => x.Guid == a.Guid));
                    }
                    
                    #endregion

                    #region find app shortnames in simple apps (not under any Revit tool)

                    if (apps.Count > 0)
                    {
                        var simpleApps = products.Where(p => !p.IsRootProduct && p.Type == ProductType.Product);

                        foreach (var simpleApp in simpleApps)
                        {
                            if (simpleApp.Features?.Count > 0)
                            {
                                var simpleAppApps = simpleApp.FeaturesCommercial;

                                if(simpleAppApps != null && simpleAppApps.Count > 0)
                                {
                                    if(simpleAppApps.Any(f => apps.Any(l => l.Guid == f.Guid)))
                                    {
                                        rootProductsByFeatures.Add(simpleApp);
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                }

                #region Add not found app shortnames to override list with placeholder product (only for info purpose)
                if (includeNotFoundApps && notFoundApps?.Count > 0)
                {
                    foreach (var notFoundApp in notFoundApps)
                    {
                        var product = new ProductModel();
                        product.Name = notFoundApp;
                        product.Type = ProductType.LicenseOnly;
                        rootProductsByFeatures.Add(product);
                    }
                }

                #endregion

                IEnumerable<string> productGroups = rootProductsByFeatures.Where(x => x.Products.Any()).Select(pr => pr.Name);
                List<ProductModel> foundProducts = new List<ProductModel>();

                foreach (var productGroup in productGroups)
                {
                    if (rootProductsByFeatures.Any(x => x.Name == productGroup))
                    {
                        var groupProduct = rootProductsByFeatures[rootProductsByFeatures.IndexOf(rootProductsByFeatures.FirstOrDefault(x => x.Name == productGroup))];
                        foreach (var subProduct in groupProduct.Products)
                        {
                            if (features.Intersect(subProduct.Features.Select(x => x.AppShortName)).Count() == subProduct.Features.Select(x => x.AppShortName).Count())
                                foundProducts.Add(subProduct);
                        }
                    }
                }
                rootProductsByFeatures.AddRange(foundProducts);
            }
            catch { }

            return rootProductsByFeatures;
        }

        /// <summary>
        /// Gets list of root products which contain the specified app (from single app).
        /// </summary>
        /// <param name="product">Product to check.</param>
        /// <param name="app">AppModel instance to check for.</param>
        /// <returns>List of root products containing the specified app.</returns>
        public static List<ProductModel> GetProductsByAppModel(this ProductModel product, AppModel app)
        {
            try
            {
                if (product.Type == ProductType.Product)
                {
                    return product.Products?.GetProductsByAppModel(app) ?? new List<ProductModel>();
                }
                else
                {
                    // is single app
                    var foundProducts = new List<ProductModel>();

                    if (product.Features.Any(x => x.Guid.ToLower() == app.Guid.ToLower()))
                    {
                        foundProducts.Add(product);
                    }

                    return foundProducts;
                }
            }
            catch { }

            return new List<ProductModel>();
        }

        /// <summary>
        /// Gets list of root products which contain the specified app (from apps list).
        /// </summary>
        /// <param name="products">List of products to check.</param>
        /// <param name="app">AppModel instance to check for.</param>
        /// <returns>List of root products containing the specified app.</returns>
        public static List<ProductModel> GetProductsByAppModel(this IEnumerable<ProductModel> products, AppModel app)
        {
            var foundProducts = new List<ProductModel>();

            try
            {
                if (products.Any())
                {
                    return products.ToList().FindAll(x => x.Type == ProductType.Product && x.Features != null && x.Features.Any(f => f.Guid.ToLower() == app.Guid.ToLower()));
                }
            }
            catch { }

            return foundProducts;
        }

        /// <summary>
        /// Gets the suitable products list (custom override or default) for the given license key features.
        /// </summary>
        /// <param name="productsDefaultList">Default products list.</param>
        /// <param name="licFeatures">List of license key features (short app names).</param>
        /// <param name="productsCustomList">Optional custom products list.</param>
        /// <param name="productGuid">Optional product GUID to compare features against.</param>
        /// <returns>List of products that match the license key features.</returns>
        public static List<ProductModel> GetProductsFromLicKeyWithCompleteListOfFeatures(this IEnumerable<ProductModel> productsDefaultList, List<string> licFeatures, List<ProductModel> productsCustomList = null, string productGuid = null)
        {
            var rootProductsByFeatures = new List<ProductModel>();

            List<string> disablePopupValrizoProducts = new List<string>()
            {
                "VELRIVIA Apps", "valrizo-velrivia-bronze-silver", "ValrizoVelriviaBronzesilverSuite", "valrizo-velrivia-gold", "SmartRevit"
            };

            if (productsCustomList == null)
                productsCustomList = productsDefaultList.ToList();

            List<ProductModel> optimalChoise, specificChoise;

            if (!string.IsNullOrEmpty(productGuid))
            {
                // get specific app
                specificChoise = productsCustomList.Where(x => x.Guid.ToLower() == productGuid.ToLower()).ToList().Take(1).ToList();
                if (specificChoise != null && specificChoise.Any())
                {
                    // Compare if this specifc guid and license features are exact match and return the result than
                    // else go for normal search
                    if(specificChoise?.FirstOrDefault()?.Features.Count == licFeatures.Count)
                    {
                        return specificChoise;
                    }
                }
            }

            foreach (var sortedProduct in productsCustomList)
            {
                var sortedProductFeatuesIntersect = sortedProduct.Features.Select(x => x.AppShortName).Intersect(licFeatures.ToList()).ToList();

                // take products whose features are all present in the license key
                if (sortedProductFeatuesIntersect.Any() && sortedProductFeatuesIntersect.Count == sortedProduct.Features.Count && sortedProductFeatuesIntersect.Count <= licFeatures.Count)
                {
                    // Hide internal products from the popup list unless they have an activation status
                    if (!disablePopupValrizoProducts.Any(x => sortedProduct.Name.ToLower() == x.ToLower()) || sortedProduct.ActivationStatus != default(AppActivationStatus))
                        rootProductsByFeatures.Add(sortedProduct);
                }

            }

            optimalChoise = rootProductsByFeatures.ToList().OrderByDescending(x => x.FeaturesCommercial.Count).ToList().Take(1).ToList();
            // perfect match found, return 
            // how to get idea that this is perfect match,
            // Count is equal between licFeatures and optimalChoise features (short names) they are exactly present in license key
            if (licFeatures.Count == optimalChoise.FirstOrDefault()?.Features.Count)
            {
                return optimalChoise;
            }

            foreach (var sortedProduct in productsCustomList)
            {
                // Check if feature from license key is found in sub products of sorted product (Part A)
                var featuresCheck = sortedProduct.Products.Where(p => p.ActivationStatus != AppActivationStatus.ThirdPartyActivation).Select(x => x.AppShortName).Intersect(licFeatures.ToList()).ToList();
                if (featuresCheck.Any())
                {
                    //check if product with feature count equal license key feature count and there was no extra license key features found (Part B) no exact match like 5 license keys sorted product 3
                    if (featuresCheck.Count == sortedProduct.Products.Where(p => p.ActivationStatus != AppActivationStatus.ThirdPartyActivation).Count() && featuresCheck.Count == licFeatures.Count)
                    {
                        return new List<ProductModel>() { sortedProduct };
                    }
                }
            }

            // If nothing fits exactly, return the products found above
            return rootProductsByFeatures;
        }

    }
}
