using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Utils;
using Prism.Events;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Data.Repositories;
using Valdanix.DrareVan.Data.Repositories.AppRepositoriesMerge;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Services;
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Models;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    [Collection(WebStandIn.Collection)]
    public class StyleAndDataTests
    {
        #region J5 catalogue merged with the installed apps

        [Fact]
        public void InstalledAppShowsInstalledOlderOneNeedsUpdateAfterHardReload()
        {
            using (var web = new WebStandIn())
            {
                var current = Registered("Current", "1.0");
                var older = Registered("Older", "1.0");
                var other = new AppModel { Guid = Guid.NewGuid().ToString(), Name = "Other", Version = "1.0" };
                try
                {
                    web.Write("appstore.json", Catalogue(current, older, other));
                    InternetConnectionService.WasChecked = false;
                    var store = new StoreAppsRepository();
                    store.HardAppStoreReload();
                    var all = new AllAppsRepository(new List<IAppRepository> { new InstalledAppRepository(new EventAggregator()), store }, new AppsRepositoryMergerByWeb());

                    Assert.False(all.GetAllProducts().Single(p => p.Guid == older.Guid).NeedsUpdate());

                    // the vendor publishes a new version: the update list refresh reloads the catalogue
                    older.Version = "2.0";
                    web.Write("appstore.json", Catalogue(current, older, other));
                    store.HardAppStoreReload();
                    var products = all.GetAllProducts().ToList();

                    Assert.True(products.Single(p => p.Guid == current.Guid).IsInstalled());
                    Assert.Equal(current.Name, products.Single(p => p.Guid == current.Guid).AppShortName); // a single-app product keeps its app's values
                    Assert.False(products.Single(p => p.Guid == current.Guid).NeedsUpdate());
                    Assert.True(products.Single(p => p.Guid == older.Guid).NeedsUpdate());
                    Assert.False(products.Single(p => p.Guid == other.Guid).IsInstalled());

                    // marked for uninstall, it no longer counts as installed, updatable or not
                    new RegistryController().SetAppForUninstall(older, null);
                    Assert.False(all.GetAllProducts().Single(p => p.Guid == older.Guid).IsInstalled());
                }
                finally
                {
                    RepositoryOptionProvider.AppsStore = null;
                    Unregister(current);
                    Unregister(older);
                }
            }
        }

        #endregion

        #region J9 uninstall a product

        [Fact]
        public void UninstallErrorOfAnAppWithNoNameIsReported()
        {
            var events = new EventAggregator();
            var errors = new List<string>();
            events.GetEvent<ErrorOccuredEvent>().Subscribe(e => errors.Add(e.Message));
            var app = new AppModel { Guid = Guid.NewGuid().ToString() };

            new UninstallAppController(new ListRepository(new ProductModel { Features = { app } }), events).UninstallApp(app.Guid);

            Assert.Single(errors);
        }

        #endregion

        #region J12 recently used products

        [Fact]
        public void RecentlyUsedOrderIsSavedWithItsProducts()
        {
            var recent = RecentlyUsedAppsOrderProvider.ConstructRepository();
            var previous = recent.Load();
            try
            {
                var order = new RecentlyUsedAppsOrderProvider();
                order.RecentlyUsedApps.Add(new AppNameAndGuid("g1", "First"), 2);
                order.RecentlyUsedApps.Add(new AppNameAndGuid("g2", "Second"), 1);
                recent.Save(order);

                Assert.Equal(new[] { "g1:First:2", "g2:Second:1" }, RecentlyUsedAppsOrderProvider.ConstructRepository().Load().RecentlyUsedApps.Select(p => p.Key.Guid + ":" + p.Key.Name + ":" + p.Value));
            }
            finally
            {
                recent.Save(previous);
            }
        }

        #endregion

        #region J20 welcome pages, licence agreement and metrics consent

        [Fact]
        public async Task WelcomePagesComeFromTheWeb()
        {
            using (var web = new WebStandIn())
            {
                Assert.Null(await new WelcomeDataRepository().GetWelcomeDataAsync());

                web.Write("welcome.json", "[\"page1.html\",\"page2.html\"]");

                Assert.Equal(new[] { "page1.html", "page2.html" }, await new WelcomeDataRepository().GetWelcomeDataAsync());
            }
        }

        [Fact]
        public void AgreementIsShownUntilAcceptedAndAgainForANewVersion()
        {
            using (var web = new WebStandIn())
            {
                File.Delete(MetricsSettingsRepositoryProvider.UserConfigFullPath);
                web.Write("agreement.html", "<html>agreement</html>");
                web.Write("agreement-version.txt", "3");
                try
                {
                    MetricsSettingsController.InitSettings();
                    Assert.True(MetricsSettingsController.AgreementShouldBeShown());

                    MetricsSettingsController.SetWasSetByDock();
                    MetricsSettingsController.InitSettings();
                    Assert.False(MetricsSettingsController.AgreementShouldBeShown());

                    web.Write("agreement-version.txt", "4");
                    MetricsSettingsController.InitSettings();
                    Assert.True(MetricsSettingsController.AgreementShouldBeShown());
                }
                finally
                {
                    File.Delete(MetricsSettingsRepositoryProvider.UserConfigFullPath);
                }
            }
        }

        #endregion

        #region Helpers

        internal static AppModel Registered(string name, string version)
        {
            var app = new AppModel { Guid = Guid.NewGuid().ToString(), Name = name + " h6", Version = version, AppCommerceType = AppCommercialType.Free };
            new RegistryController().CreateUpdateAppRegistryValues(app, app.Name, new List<string>());
            return app;
        }

        internal static void Unregister(AppModel app)
        {
            string error = "";
            RegistryUtils.GetAppsRegistryKey(SettingsModel.GetRegistryHive(), RegistyConstants.CurrentRevitVersion, true, ref error)?.DeleteSubKeyTree(app.Guid, false);
        }

        /// <summary>A repository holding the given products.</summary>
        private sealed class ListRepository : IAppRepository
        {
            public ListRepository(params ProductModel[] products) => AllProducts = products;
            public IEnumerable<ProductModel> AllProducts { get; }
            public RepositoryType RepositorySource => RepositoryType.Registry;
            public IEnumerable<ProductModel> GetAllProducts() => AllProducts;
            public void Reload() { }
        }

        private static string Catalogue(params AppModel[] apps)
        {
            var products = apps.Select(a => $"{{\"Guid\":\"{a.Guid}\",\"Type\":\"Product\",\"Name\":\"{a.Name}\",\"AppShortName\":\"{a.Name}\",\"Version\":\"{a.Version}\",\"ProductCommerceType\":\"Free\",\"Features\":[],\"Products\":[]}}");
            return "{\"Products\":[" + string.Join(",", products) + "]}";
        }

        #endregion
    }
}
