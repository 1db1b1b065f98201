using System;
using System.Collections.Generic;
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Utils;
using Microsoft.Win32;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.MsiAppInstaller.Models;

namespace Valdanix.MsiAppInstaller
{
    /// <summary>
    /// Keeps the installed apps in the registry: Software\Owner\LauncherName\Apps\RevitVersion\[app guid],
    /// one string value per app property.
    /// </summary>
    public class RegistryController
    {
        #region Public methods

        public void CreateUpdateAppRegistryValues(AppModel app, string productName, List<string> groupNames)
        {
            var values = new Dictionary<string, string>
            {
                { "Name", app.Name },
                { "AppShortName", app.AppShortName },
                { "Version", app.Version },
                { "VersionHash", app.VersionHash },
                { "RevitVersion", app.RevitVersion },
                { "AssemblyName", app.AssemblyName },
                { "AssemblyLocation", app.AssemblyLocation },
                { "AppConfigLocation", app.AppConfigLocation },
                { "ClassName", app.ClassName },
                { "IconLocation", app.IconLocation },
                { "RevitToolbarTabName", app.RevitToolbarTabName },
                { "RevitToolbarPanelName", app.RevitToolbarPanelName },
                { "AppCommerceType", app.AppCommerceType.ToString() },
                { "CreateRevitToolbar", app.CreateRevitToolbar.ToString() },
                { "Uninstall", app.Uninstall.ToString() },
                { "ProductName", productName },
                { "ProductGroups", string.Join(";", groupNames ?? new List<string>()) }
            };
            SetValues(app, values);
        }

        /// <summary>
        /// Stores whether the app's ribbon toolbar is shown (<see cref="AppModel.CreateRevitToolbar"/>).
        /// </summary>
        public void SetAppToolbarCreated(AppModel app)
        {
            SetValues(app, new Dictionary<string, string> { { "CreateRevitToolbar", app.CreateRevitToolbar.ToString() } });
        }

        /// <summary>
        /// Marks the app to be removed at the next start.
        /// </summary>
        public void SetAppForUninstall(AppModel app, ProductModel product)
        {
            app.Uninstall = true;
            LoggerInternal.WriteLine($"InfoId:6d2b8e41-7c3f-4a95-b0e6-1f9a2c8d4e77\nApp {app} of product {product?.Name} marked for uninstall");
            SetValues(app, new Dictionary<string, string> { { "Uninstall", true.ToString() } });
        }

        /// <summary>
        /// True when the app is marked for uninstall, so that its files and registry entry are to be removed now.
        /// </summary>
        public bool UninstallApp(AppModel app)
        {
            try
            {
                using (var appKey = OpenAppKey(app, false))
                {
                    return bool.TryParse(RegistryUtils.RetrieveRegisterValue(appKey, "Uninstall"), out var uninstall) && uninstall;
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:9b4e1f72-3a6c-4d08-8e25-c71d0f3b6a94" + "\nUnexpected error occurred", ex);
            }
            return false;
        }

        #endregion

        #region Private methods

        private void SetValues(AppModel app, Dictionary<string, string> values)
        {
            try
            {
                using (var appKey = OpenAppKey(app, true))
                {
                    foreach (var value in values)
                        RegistryUtils.CreateUpdateValueKey(appKey, value.Key, value.Value ?? string.Empty);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:e7a35c19-0f42-4b8d-a6d1-58c2b9e04f3a" + "\nUnexpected error occurred\nCan not write app " + app, ex);
            }
        }

        private RegistryKey OpenAppKey(AppModel app, bool writable)
        {
            string error = string.Empty;
            using (var appsKey = RegistryUtils.GetAppsRegistryKey(SettingsModel.GetRegistryHive(), RegistyConstants.CurrentRevitVersion, writable, ref error))
            {
                if (!string.IsNullOrEmpty(error))
                    LoggerInternal.WriteLine("ErrId:0c5d7a83-2e91-4f6b-b3a8-94e1d6c2f705" + "\nCan not open the apps registry key: " + error);

                return writable ? appsKey?.CreateSubKey(app.Guid) : appsKey?.OpenSubKey(app.Guid, false);
            }
        }

        #endregion
    }
}
