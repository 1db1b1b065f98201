/*
 * Merges product lists from several app repositories into one list by folding each later
 * repository's products into the result built so far. Each pairwise merge first matches
 * accumulated products to source products in three passes and copies source details onto the
 * matches. It then marks apps whose version hash differs from the source as update available, adds
 * products that only the source has, and recomputes sizes. Last, it attaches subscription groups
 * and reconciles installed subscription groups with their source versions. Products are changed in
 * place, so the merged list holds the same instances as the inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Dock.AppRemover.Model;

using Valdanix.MsiAppInstaller;
using Valdanix.DrareVan.Models;

using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Data.Repositories.Interfaces;

namespace Valdanix.DrareVan.Data.Repositories.AppRepositoriesMerge
{
    public class RepositoryMerger : IRepositoryMerger
    {
        /// <summary>
        /// The first repository's products seed the result and act as the installed side of every
        /// later pairwise merge. An empty repository list throws on index 0. Repositories that
        /// return no products are skipped, so with lists of 5, 0 and 3 products only one merge
        /// runs, against the third list.
        /// </summary>
        public IEnumerable<ProductModel> MergeProductLists(List<IAppRepository> appRepositories)
        {
            var products = appRepositories[0].GetAllProducts();
            for (int i = 1; i < appRepositories.Count; i++)
            {
                var newProducts = appRepositories[i].GetAllProducts();
                if (newProducts.Count() != 0)
                    products = MergeProductLists(products, newProducts);
            }
            return products;
        }

        /// <summary>
        /// Returns a new list that holds only the installed products when the source is null or
        /// empty. Otherwise installed products are updated in place, and source product instances
        /// may be inserted into the result directly.
        /// </summary>
        private IEnumerable<ProductModel> MergeProductLists(IEnumerable<ProductModel> installedProducts, IEnumerable<ProductModel> appStoreProducts)
        {
            var mergedProductList = new List<ProductModel>();
            if (appStoreProducts != null && appStoreProducts.Count() > 0)
            {

                foreach (var product in installedProducts)
                {
                    // First pass: an exact name match, where the first source product with that
                    // name wins.
                    var matchingProductFromSource = appStoreProducts.Where(a => a.Name == product.Name).FirstOrDefault();
                    if (matchingProductFromSource == null)
                    {
                        // Second pass: the source name contains the installed name, every source
                        // feature Guid occurs in the installed product, and the feature counts are
                        // equal. Installed "Tools" with features A and B matches source "Tools
                        // Pro" with B and A, but not "Tools Pro" with only A.
                        matchingProductFromSource = appStoreProducts.Where(a =>
                        {
                            if (a.Name.Contains(product.Name))
                                if (a.Features.All(p => product.Features.Any(f => f.Guid == p.Guid)))
                                {
                                    return a.Features.Count == product.Features.Count;
                                }
                            return false;
                        }).FirstOrDefault();
                    }
                    if (matchingProductFromSource == null)
                    {
                        // Third pass: the same Guid and count test with no name condition at all.
                        matchingProductFromSource = appStoreProducts.Where(a => a.Features.All(p => product.Features.Any(f => f.Guid == p.Guid))).Where(a => a.Features.Count == product.Features.Count).FirstOrDefault();
                    }
                    if (matchingProductFromSource != null)
                    {
                        UpdateInstalledProductProperties(product, matchingProductFromSource);
                    }
                }

                // The merged list shares instances with installedProducts, so the edits below also
                // change the caller's products.
                mergedProductList.AddRange(installedProducts);
                foreach (var product in mergedProductList)
                {
                    if (product.Type == ProductType.App) //i.e when you run into a subscribed app, check whether app store has a newer instance of it 
                    {
                        foreach (AppModel app in product.Features)
                        {
                            // The source feature is looked up by Guid across every source product,
                            // not only the matched product.
                            var appFromSource = appStoreProducts.SelectMany(f => f.Features).Where(t => t.Guid == app.Guid).FirstOrDefault();
                            SetAppInstallStatus(app, appFromSource);
                        }
                    }
                    else if (product.Type == ProductType.Subscription)
                    {
                        // Each member of a subscription is refreshed from the source product with
                        // the same exact name, and then its features are checked for updates one
                        // by one.
                        foreach (var p in product.Products)
                        {
                            //First is determine the currently displayed name and version of all apps in the payment group
                            var matchingProdAppStore = appStoreProducts.Where(a => a.Name == p.Name).FirstOrDefault();
                            if (matchingProdAppStore != null)
                                UpdateInstalledProductProperties(p, matchingProdAppStore);
                            foreach (var app in p.Features)
                            {
                                var appFromSource = appStoreProducts.SelectMany(f => f.Features).Where(t => t.Guid == app.Guid).FirstOrDefault();
                                SetAppInstallStatus(app, appFromSource);
                            }
                        }
                    }
                }

                //Check whether data source has apps for some of installed tools
                foreach (var product in appStoreProducts)
                {
                    // Only source products whose name is not yet in the merged list are
                    // considered. The list grows inside this loop, so a later source product with
                    // a repeated name is skipped.
                    if (!mergedProductList.Any(p => p.Name == product.Name))
                    {
                        if (product.Type == ProductType.App)
                        {
                            for (int i = 0; i < product.Features.Count; i++)
                            {
                                // Looks for a merged feature with the same AppShortNameInternal
                                // for which IsInstalled() is true, and copies its local install
                                // details onto the source feature. The source entry then carries
                                // the local install state.
                                var belongToApp = mergedProductList.SelectMany(p => p.Features).Where(f => f.AppShortNameInternal == product.Features[i].AppShortNameInternal && f.IsInstalled()).FirstOrDefault();
                                if (belongToApp != null)
                                {
                                    UpdateAppsFromAppStore(product.Features[i], belongToApp);
                                }
                            }
                        }
                        else if (product.Type == ProductType.Subscription)
                        {
                            
                            foreach(ProductModel prod in product.Products)
                            {
                                for (int i = 0; i < prod.Features.Count; i++)
                                {
                                    var belongToProd = mergedProductList.SelectMany(p => p.Features).Where(f => f.AppShortNameInternal == prod.Features[i].AppShortNameInternal && f.IsInstalled()).FirstOrDefault();
                                    if (belongToProd != null)
                                    {
                                        UpdateAppsFromAppStore(prod.Features[i], belongToProd);
                                    }
                                }
                            }
                        }
                        if (!mergedProductList.Any(a => a.Name == product.Name))
                        {
                            // Products with more than one feature, and all subscriptions, are
                            // added. A single-feature product is added only if no merged product's
                            // Guid equals that feature's Guid. An App product with no features is
                            // never added.
                            if (product.Features.Count > 1 || product.Type == ProductType.Subscription)
                            {
                                mergedProductList.Add(product);
                            }
                            else if (product.Features.Count == 1 && !mergedProductList.Any(p => p.Guid == product.Features[0].Guid || p.Name == product.Name))
                            {
                                mergedProductList.Add(product);
                            }
                        }
                    }
                }

                foreach (var product in mergedProductList)
                {
                    //Calculate size for products 
                    if (product.Type == ProductType.App)
                    {
                        // The size of an App is the sum of its feature sizes; features of 10 and
                        // 25 give 35.
                        product.Size = 0;
                        product.Features.ForEach(s => {
                            product.Size += s.Size;
                        });
                    }
                    else if (product.Type == ProductType.Subscription)
                    {
                        // The size of a subscription counts only the features of its member
                        // products, not its own Features list.
                        product.Size = 0;
                        product.Products.ForEach(p=> {
                            p.Features.ForEach(f => {
                                product.Size += f.Size;
                            });
                        });
                    }

                    //Find all payment groups with feature it product and add them to ProductGroup.
                    var groups = appStoreProducts.Where(t => t.Type == ProductType.Subscription).ToList();
                    // The groups are the source subscriptions that list a member with this
                    // product's Guid.
                    var belongsToProductGroups = groups.Where(a => a.Products.Any(t => t.Guid == product.Guid)).Distinct().ToList();
                    // The groups are added only when none of the product's existing groups shares
                    // a name with a found group. A product that already holds any one of them gets
                    // no new groups.
                    if (!product.ProductGroups.Any(a => belongsToProductGroups.Any(g => g.Name == a.Name)))
                    {
                        product.ProductGroups.AddRange(belongsToProductGroups);
                    }
                }

                //Do the same for installed products
                var installedProductGroups = installedProducts.Where(p => p.Type == ProductType.Subscription).ToList();
                var appStoreProductGroups = appStoreProducts.Where(p => p.Type == ProductType.Subscription).ToList();
                for (int i = 0; i < installedProductGroups.Count; i++)
                {
                    ProductModel matchingGroupFromSource = appStoreProductGroups.Where(p => p.Name == installedProductGroups[i].Name).FirstOrDefault();
                    int matchingIndex = mergedProductList.FindIndex(p => p.Name == installedProductGroups[i].Name);
                    if (matchingGroupFromSource != null)
                    {
                        // A group that is not installed is replaced by the source group. First,
                        // Uninstall, BelongsToProductGroups and BelongsToProducts are copied onto
                        // the source group's matching features. Matching goes by product name,
                        // then by feature Guid, and only for members that have a feature with
                        // Uninstall set.
                        if (!installedProductGroups[i].IsInstalled())
                        {
                            var installedApp = mergedProductList[matchingIndex].Products.Where(p => p.Features.Any(f => f.Uninstall));
                            if (installedApp.Count() != 0 || installedApp != null)
                            {
                                foreach (var product in installedApp) //Loop through overlapping tools in not installed group
                                {
                                    var matchingProduct = matchingGroupFromSource.Products.Find(p => p.Name == product.Name);
                                    if (matchingProduct != null)
                                    {
                                        foreach (var feature in matchingProduct.Features)
                                        {
                                            var matchingFeature = product.Features.Find(f => f.Guid == feature.Guid);
                                            if (matchingFeature != null)
                                            {
                                                feature.Uninstall = matchingFeature.Uninstall;
                                                feature.BelongsToProductGroups = matchingFeature.BelongsToProductGroups;
                                                feature.BelongsToProducts = matchingFeature.BelongsToProducts;
                                            }
                                        }
                                    }
                                }
                            }
                            // From here on the merged list holds the source group's instance in
                            // place of the installed one.
                            mergedProductList[matchingIndex] = matchingGroupFromSource;
                        }
                        else
                        {
                            // An installed group gains members when the source group has more
                            // products or has a product name the installed group lacks.
                            if (matchingGroupFromSource.Products.Count > installedProductGroups[i].Products.Count || matchingGroupFromSource.Products.Any(t => !installedProductGroups[i].Products.Any(p => p.Name == t.Name)))
                            {
                                foreach (var product in matchingGroupFromSource.Products)
                                {
                                    var mergedProduct = mergedProductList.Where(n => n.Guid == product.Guid).FirstOrDefault();
                                    // For each missing name, the merged product with the same Guid
                                    // is added if there is one, and the source product itself is
                                    // added as well.
                                    if (mergedProduct != null && !installedProductGroups[i].Products.Any(a => a.Name == product.Name))
                                        mergedProductList[matchingIndex].Products.Add(mergedProduct);
                                    if (!installedProductGroups[i].Products.Any(a => a.Name == product.Name))
                                        mergedProductList[matchingIndex].Products.Add(product);
                                }
                            }
                            // Members whose names are missing from the source group are then
                            // removed. Installed A,B against source A,C becomes A,C.
                            mergedProductList[matchingIndex].Products.RemoveAll(a => !matchingGroupFromSource.Products.Any(n => n.Name == a.Name));
                        }
                    }
                }
            }
            else
            {
                mergedProductList.AddRange(installedProducts);
            }
            return mergedProductList;
        }

        /// <summary>
        /// Copies local install details from the installed feature onto the source feature: config
        /// and assembly locations, class name, toolbar settings, group links and install status.
        /// The Guid is also overwritten, so later Guid lookups find the installed identity. The
        /// version is set from RegistyConstants.CurrentRevitVersion instead of being copied.
        /// </summary>
        private static void UpdateAppsFromAppStore(AppModel appStoreFeature, AppModel matchingInstalledFeature)
        {
            appStoreFeature.AppConfigLocation = matchingInstalledFeature.AppConfigLocation;
            appStoreFeature.AssemblyName = matchingInstalledFeature.AssemblyName;
            appStoreFeature.BelongsToProducts = matchingInstalledFeature.BelongsToProducts;
            appStoreFeature.BelongsToProductGroups = matchingInstalledFeature.BelongsToProductGroups;
            appStoreFeature.AppInstallStatus = matchingInstalledFeature.AppInstallStatus;
            appStoreFeature.Assembly = matchingInstalledFeature.Assembly;
            appStoreFeature.AssemblyLocation = matchingInstalledFeature.AssemblyLocation;
            appStoreFeature.ClassName = matchingInstalledFeature.ClassName;
            appStoreFeature.CreateRevitToolbar = matchingInstalledFeature.CreateRevitToolbar;
            appStoreFeature.RevitToolbarPanelName = matchingInstalledFeature.RevitToolbarPanelName;
            appStoreFeature.RevitToolbarTabName = matchingInstalledFeature.RevitToolbarTabName;

            appStoreFeature.RevitVersion = RegistyConstants.CurrentRevitVersion;
            appStoreFeature.Guid = matchingInstalledFeature.Guid;
        }

        /// <summary>
        /// Descriptive fields are filled only when the product's own value is null or empty. An
        /// empty IconUrl takes the source's, while a HelpUrl already set is kept. The commerce
        /// fields BuyAppUrl, TrialType, VideoUrl, ProductCommerceType and IsRootProduct are always
        /// overwritten.
        /// </summary>
        private static void UpdateInstalledProductProperties(ProductModel product, ProductModel matchingProductFromSource)
        {
            if (string.IsNullOrEmpty(product.IconUrl))
            {
                product.IconUrl = matchingProductFromSource.IconUrl;
            }
            if (string.IsNullOrEmpty(product.AboutProductUrl))
            {
                product.AboutProductUrl = matchingProductFromSource.AboutProductUrl;
            }
            if (string.IsNullOrEmpty(product.HelpUrl))
            {
                product.HelpUrl = matchingProductFromSource.HelpUrl;
            }
            if (string.IsNullOrEmpty(product.Date))
            {
                product.Date = matchingProductFromSource.Date;
            }
            if (string.IsNullOrEmpty(product.Description))
            {
                product.Description = matchingProductFromSource.Description;
            }
            if (string.IsNullOrEmpty(product.Guid))
            {
                product.Guid =  matchingProductFromSource.Guid;
            }
            if (string.IsNullOrEmpty(product.Version))
            {
                product.Version = matchingProductFromSource.Version;
            }
            product.BuyAppUrl = matchingProductFromSource.BuyAppUrl;
            product.TrialType = matchingProductFromSource.TrialType;
            product.VideoUrl = matchingProductFromSource.VideoUrl;
            product.ProductCommerceType = matchingProductFromSource.ProductCommerceType;
            product.IsRootProduct = matchingProductFromSource.IsRootProduct;

            foreach (var feature in product.Features)
            {
                feature.RevitVersion = RegistyConstants.CurrentRevitVersion;
                if (matchingProductFromSource.Features.Count != 0)
                {
                    // Each feature is matched to the first source feature with the same Guid or
                    // AppShortNameInternal. With no match, Changelog and ShortDescription become
                    // null and overwrite the existing values.
                    feature.Changelog = matchingProductFromSource.Features.Find(f => f.Guid == feature.Guid || feature.AppShortNameInternal == f.AppShortNameInternal)?.Changelog;
                    feature.ShortDescription = matchingProductFromSource.Features.Find(f => f.Guid == feature.Guid || feature.AppShortNameInternal == f.AppShortNameInternal)?.ShortDescription;
                    try
                    {
                        // With no match, reading Size throws NullReferenceException, and the empty
                        // catch leaves both Size and Date unchanged.
                        feature.Size = matchingProductFromSource.Features.Find(f => f.Guid == feature.Guid || feature.AppShortNameInternal == f.AppShortNameInternal).Size;
                        feature.Date = matchingProductFromSource.Features.Find(f => f.Guid == feature.Guid || feature.AppShortNameInternal == f.AppShortNameInternal)?.Date;
                    }
                    catch { }
                    // Only a feature without a VersionHash takes the source's hash. It then has
                    // its values written through RegistryController together with the product name
                    // and group names, and any exception there is ignored.
                    if (string.IsNullOrEmpty(feature.VersionHash))
                    {
                        feature.VersionHash = matchingProductFromSource.Features.Find(f => f.Guid == feature.Guid || feature.AppShortNameInternal == f.AppShortNameInternal)?.VersionHash;
                        RegistryController registry = new RegistryController();
                        try
                        {
                            var productGroupNames = product.ProductGroups.Select(s => s.Name).ToList();
                            registry.CreateUpdateAppRegistryValues(feature, product.Name, productGroupNames);
                        }
                        catch { 
                        
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Does nothing when no source feature was found. Otherwise Size always comes from the
        /// source. The status changes only when the local hash is non-empty and string.Compare
        /// finds it different from the source hash. "abc1" against "abc2" gives UpdateAvailable and
        /// takes the source's installer URL and date. A null source hash also differs, because any
        /// non-null string compares greater than null. Equal hashes leave the status as it was.
        /// </summary>
        private void SetAppInstallStatus(AppModel app, AppModel appFromSource)
        {
            try
            {
                if (appFromSource != null)
                {
                    app.Size = appFromSource.Size;
                    var versionHash = app.VersionHash;

                    if (!string.IsNullOrEmpty(versionHash))
                    {
                        var versionHashFromRepository = appFromSource.VersionHash;
                        var status = string.Compare(versionHash, versionHashFromRepository);

                        if (status != 0)
                        {
                            app.AppInstallStatus = AppStoreStatus.UpdateAvailable;
                            app.InstallerUrl = appFromSource.InstallerUrl;
                            app.Date = appFromSource.Date;
                        }
                    }
                }
            }
            catch { }
        }
    }
}
