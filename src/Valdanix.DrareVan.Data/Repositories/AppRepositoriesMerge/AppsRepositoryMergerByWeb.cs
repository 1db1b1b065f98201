/*
 * Merges the product lists from a registry repository and a web repository into one list. When the
 * web source yields products, the installed apps from the registry are first stripped of group and
 * product memberships that the web catalogue no longer lists. Each installed app is then matched
 * to the web apps, and every match receives the local install details and an install status. The
 * web list is returned in that case, otherwise the registry list, or an empty list when neither
 * yields products or an exception occurs.
 */
using Ac.Dock.AppRemover.Model;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Data.Repositories.Interfaces;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Services.Logger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Data.Repositories.AppRepositoriesMerge
{
    /// <summary>
    /// This class support the join of the results from MSI and WEB repository
    /// </summary>
    public class AppsRepositoryMergerByWeb : IRepositoryMerger
    {
        #region IRepositoryMerger
        /// <summary>
        /// Update the web products with install status depending on the MSI result
        /// </summary>
        /// <param name="appRepositories"></param>
        /// <returns></returns>
        public IEnumerable<ProductModel> MergeProductLists(List<IAppRepository> appRepositories)
        {
            // Any exception while loading or matching is logged, and the method then returns the
            // empty list at the end.
            try
            {
                //Always load first registry entries as they are the latest and most recent
                var appsFromMSISource = appRepositories.Find(x => x.RepositorySource == RepositoryType.Registry)?.GetAllProducts() ?? new List<ProductModel>();

                // Materialized once with ToList so the objects updated in the loops below are the
                // same ones returned.
                var appsFromWebSource = appRepositories.FirstOrDefault(x => x.RepositorySource == RepositoryType.Web)?.GetAllProducts().ToList();
                if (appsFromWebSource != null && appsFromWebSource.Any())
                {
                    // Flattens the registry products into single apps, including non-commercial
                    // ones, so every installed app can be matched.
                    var installedApps = appsFromMSISource?.GetSingleApps(onlyCommercial: false) ?? new List<AppModel>();

                    // Must run before matching, because the mapping copies the BelongsTo lists
                    // from the installed app onto the web app, so only the pruned lists reach the
                    // result.
                    SynchronizeInstalledFromGroupsAndProduct(installedApps, appsFromWebSource);

                    foreach (var webProduct in appsFromWebSource)
                    {
                        // Every installed app is checked against every web product, so one
                        // installed app can update matching apps in several products, and a later
                        // match overwrites earlier data on the same web app.
                        foreach (var installedApp in installedApps)
                        {
                            //Find product match
                            var appFromWeb = webProduct?.GetSingleApps(onlyCommercial: false)?.Find(f => f.Guid.ToLower() == installedApp.Guid.ToLower());
                            //Find commercial type match
                            if(appFromWeb == null && installedApp.AppCommerceType == AppCommercialType.RHB)
                            {
                                // Fallback for RHB apps only: matches by internal short name,
                                // compared with exact case, when no Guid matched.
                                appFromWeb = webProduct?.GetSingleApps(onlyCommercial: false)?.Find(f => f.AppShortNameInternal == installedApp.AppShortNameInternal);
                            }
                            if (appFromWeb != null)
                            {
                                MapFeaturesAndSetInstallStatus(installedApp, appFromWeb);
                            }
                        }
                    }
                    // Returned even if nothing matched; unmatched web apps keep the status they
                    // came with.
                    return appsFromWebSource;
                }
                else if (appsFromMSISource != null && appsFromMSISource.Any())
                {
                    // The registry list is returned unchanged when the web source yields nothing.
                    return appsFromMSISource;
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:10dfa74eb74b4814816e3801794afc23\nUnexpected error occurred", ex);
            }
            return new List<ProductModel>();
        }

        #endregion

        /// <summary>
        /// Remove invalid belongs to groups and product from apps on web server 
        /// (sometimes names are changed on the site but not updated on the tool side)
        /// Synchronize with the local installed apps
        /// </summary>
        /// <param name="installedApps"></param>
        /// <param name="productsFromWeb"></param>
        private void SynchronizeInstalledFromGroupsAndProduct(List<AppModel> installedApps, IEnumerable<ProductModel> productsFromWeb)
        {
            // Each list is rebuilt from scratch, so names not found are dropped and a list with no
            // survivors becomes empty rather than null.
            foreach (var app in installedApps)
            {
                if (app.BelongsToProductGroups?.Count > 0)
                {
                    var groupNames = new List<string>();
                    foreach (var productGroup in app.BelongsToProductGroups)
                    {
                        // A group survives only if a Master product has the same name, ignoring
                        // case.
                        if (productsFromWeb.Any(x => x.Type == ProductType.Master && x.Name?.ToLower() == productGroup?.ToLower()))
                        {
                            groupNames.Add(productGroup);
                        }
                    }
                    app.BelongsToProductGroups = groupNames;
                }

                if (app.BelongsToProducts?.Count > 0)
                {
                    var productNames = new List<string>();
                    foreach (var product in app.BelongsToProducts)
                    {
                        // A product survives if some Master product has a child with that name, or
                        // if a Suite product itself has that name, both ignoring case.
                        if (productsFromWeb.Where(x => x.Type == ProductType.Master && x.Products?.Count > 0).Any(x => x.Products.Any(y => y.Name?.ToLower() == product?.ToLower())) ||
                            productsFromWeb.Where(x => x.Type == ProductType.Suite).Any(x => x.Name?.ToLower() == product?.ToLower()))
                        {
                            productNames.Add(product);
                        }
                    }
                    app.BelongsToProducts = productNames;
                }
            }
        }

        /// <summary>
        /// Set the Status and the extra features from the windows uninstaller 
        /// </summary>
        /// <param name="installedApp"></param>
        /// <param name="appFromWeb"></param>
        private void MapFeaturesAndSetInstallStatus(AppModel installedApp, AppModel appFromWeb)
        {
            try
            {
                // Installed values overwrite the web ones unconditionally, including nulls.
                appFromWeb.AppConfigLocation = installedApp.AppConfigLocation;
                appFromWeb.AssemblyName = installedApp.AssemblyName;
                appFromWeb.BelongsToProducts = installedApp.BelongsToProducts;
                appFromWeb.BelongsToProductGroups = installedApp.BelongsToProductGroups;
                appFromWeb.AppInstallStatus = installedApp.AppInstallStatus;
                appFromWeb.Uninstall = installedApp.Uninstall;
                appFromWeb.Assembly = installedApp.Assembly;
                appFromWeb.AssemblyLocation = installedApp.AssemblyLocation;
                appFromWeb.ClassName = installedApp.ClassName;
                appFromWeb.CreateRevitToolbar = installedApp.CreateRevitToolbar;
                // Toolbar panel and tab names only fill gaps; a non-blank web value wins.
                if (string.IsNullOrWhiteSpace(appFromWeb.RevitToolbarPanelName))
                {
                    appFromWeb.RevitToolbarPanelName = installedApp.RevitToolbarPanelName;
                }
                if (string.IsNullOrWhiteSpace(appFromWeb.RevitToolbarTabName))
                {
                    appFromWeb.RevitToolbarTabName = installedApp.RevitToolbarTabName;
                }
                #region Handle MU
                appFromWeb.RevitVersion = RegistyConstants.CurrentRevitVersion;
                var isLocalDockMsiNull = installedApp.VersionHash == null;

                // The distinct placeholders keep two null hashes from counting as equal; the null
                // local hash is handled by its own branch.
                var compareInstalled = installedApp.VersionHash ?? "a";
                var compareRemote = appFromWeb.VersionHash ?? "b";
                var sameHashInstalled = string.Compare(compareInstalled, compareRemote) == 0;
                var versionsSame = installedApp.Version == appFromWeb.Version;
                // True if any backslash-separated segment of the config path equals the web
                // version, e.g. a path segment "2.1" with web version "2.1".
                var isInPath = (installedApp.AppConfigLocation ?? "").Split('\\')
                    .ToList()
                    .Any(x => x == appFromWeb.Version);

                // The copied status is kept when versions agree (or the path holds the web
                // version) and the local hash is null or equals the remote one. Otherwise the app
                // is flagged Update, e.g. local 2.0 hash "x" against web 2.1 hash "y" with no
                // "2.1" in the path.
                if (isLocalDockMsiNull && (versionsSame || isInPath))
                {
                    //Do nothing 
                }
                else if (sameHashInstalled && (versionsSame || isInPath))
                {
                    //Do nothing
                }
                else
                {
                    appFromWeb.AppInstallStatus = AppStoreStatus.Update;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Fields copied before a failure stay copied; the exception is only logged.
                LoggerInternal.WriteLine("ErrId:62a556b1cc6a48eab86318b2819a3f4e\nUnexpected error occurred", ex);
            }
        }
    }
}
