namespace Ac.Dock.AppRemover.Model
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;
    using Valdanix.DrareVan.Services.Logger;

    public enum InstallResult
    {
        Success,
        Failure
    }

    /// <summary>
    /// Removes the registration of installed apps
    /// </summary>
    public class UninstallService
    {
        /// <summary>
        /// Deletes the app keys (one per app guid) under the key path given by <paramref name="keys"/>,
        /// in HKLM for apps installed for all users, else in HKCU
        /// </summary>
        public InstallResult DeleteRegistryInformation(bool IsUserAdmin, bool InstallAppsInProgramData, List<string> guids, List<string> keys)
        {
            try
            {
                var hive = InstallAppsInProgramData ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;

                using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
                using var appsKey = baseKey.OpenSubKey(string.Join("\\", keys), writable: true);

                if (appsKey != null)
                {
                    foreach (var guid in guids)
                    {
                        appsKey.DeleteSubKeyTree(guid, throwOnMissingSubKey: false);
                    }
                }

                return InstallResult.Success;
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:5c2e8f1a7d3b4e6c9a0b1d2e3f4a5b6c" + "\nUnexpected error occurred", ex);
            }

            return InstallResult.Failure;
        }
    }
}
