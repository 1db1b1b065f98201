using Ac.Dock.AppRemover.Model;
using Microsoft.Win32;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Services.Logger;
using Ac.Dock.AppRemover.Utils;
using Valdanix.MsiAppInstaller.Models;

namespace Valdanix.DrareVan.Data.Repositories
{
    /// <summary>
    /// Repository of the installed apps, read from the registry where <c>RegistryController</c> registers them
    /// </summary>
    public class InstalledAppRepository : IInstalledAppRepository
    {
        private IEventAggregator _eventAggregator;
        private List<ProductModel> _allProducts = new List<ProductModel>();

        public RepositoryType RepositorySource { get; } = RepositoryType.Registry;

        public InstalledAppRepository(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public IEnumerable<ProductModel> AllProducts { get { return _allProducts; } }

        public IEnumerable<ProductModel> GetAllProducts()
        {
            if (_allProducts.Count == 0)
            {
                Reload();
            }

            return _allProducts;
        }

        /// <summary>
        /// Reads the installed apps again from the registry; one product per registered product name
        /// </summary>
        public void Reload()
        {
            var products = new List<ProductModel>();
            try
            {
                string error = "";
                using RegistryKey appsKey = RegistryUtils.GetAppsRegistryKey(SettingsModel.GetRegistryHive(), RegistyConstants.CurrentRevitVersion, false, ref error);

                if (appsKey != null)
                {
                    foreach (var appGuid in appsKey.GetSubKeyNames())
                    {
                        using RegistryKey appKey = appsKey.OpenSubKey(appGuid);
                        var app = ReadApp(appGuid, appKey);
                        app.Assembly = _allProducts.SelectMany(p => p.Features).FirstOrDefault(a => a.Guid == app.Guid)?.Assembly;
                        var productName = RegistryUtils.RetrieveRegisterValue(appKey, "ProductName");

                        var product = products.FirstOrDefault(p => p.Name == productName);
                        if (product == null)
                        {
                            product = new ProductModel { Name = productName, Type = ProductType.Product };
                            products.Add(product);
                        }
                        product.Features.Add(app);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:0d6b3e9f2a7c4b81a5e4c7d9f1b2a3c8" + "\nUnexpected error occurred", ex);
            }

            _allProducts = products;
        }

        public List<AppModel> GetInstalledApps()
        {
            return GetAllProducts().GetSingleApps();
        }

        public AppModel GetInstalledAppByAppGuid(string appGuid)
        {
            return GetInstalledApps().FirstOrDefault(a => a.Guid == appGuid?.ToLower());
        }

        private static AppModel ReadApp(string appGuid, RegistryKey appKey)
        {
            string Read(string name) => RegistryUtils.RetrieveRegisterValue(appKey, name);

            var app = new AppModel
            {
                Guid = appGuid,
                Name = Read(nameof(AppModel.Name)),
                AppShortName = Read(nameof(AppModel.AppShortName)),
                Version = Read(nameof(AppModel.Version)),
                VersionHash = NullIfEmpty(Read(nameof(AppModel.VersionHash))),
                RevitVersion = RegistyConstants.CurrentRevitVersion,
                AssemblyName = Read(nameof(AppModel.AssemblyName)),
                AssemblyLocation = Read(nameof(AppModel.AssemblyLocation)),
                AppConfigLocation = Read(nameof(AppModel.AppConfigLocation)),
                ClassName = Read(nameof(AppModel.ClassName)),
                IconLocation = NullIfEmpty(Read(nameof(AppModel.IconLocation))),
                RevitToolbarTabName = Read(nameof(AppModel.RevitToolbarTabName)),
                RevitToolbarPanelName = Read(nameof(AppModel.RevitToolbarPanelName)),
                CreateRevitToolbar = Read(nameof(AppModel.CreateRevitToolbar)) == bool.TrueString,
                Uninstall = Read(nameof(AppModel.Uninstall)) == bool.TrueString,
                AppInstallStatus = AppStoreStatus.InstalledOnPcLatest
            };

            if (Enum.TryParse(Read(nameof(AppModel.AppCommerceType)), out AppCommercialType commerceType))
            {
                app.AppCommerceType = commerceType;
            }

            var productName = Read("ProductName");
            if (!string.IsNullOrWhiteSpace(productName))
            {
                app.BelongsToProducts.Add(productName);
            }
            app.BelongsToProductGroups.AddRange((Read("ProductGroups") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

            return app;
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
