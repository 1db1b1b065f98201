using Microsoft.Win32;

namespace Valdanix.MsiAppInstaller.Models
{
    /// <summary>
    /// Dock options, kept in the registry by OptionsController.
    /// </summary>
    public static class SettingsModel
    {
        public static bool InstallAppsInProgramData { get; set; } = false;
        public static bool RunDockOnRevitStartup { get; set; } = true;
        public static bool UseNetworkLicences { get; set; } = false;
        public static bool StoreTabVisible { get; set; } = true;
        public static bool UpdateRegistryEntryForValrizoTools { get; set; } = false;
        public static string UpdateRegistryEntryForValrizoToolsPath { get; set; } = string.Empty;
        public static string RevitBitVersion { get; set; } = "64-bit";
        public static UpdateAction UpdateActionSetting { get; set; } = UpdateAction.Allow;

        /// <summary>
        /// Apps installed for all users are registered for the machine, otherwise for the current user.
        /// </summary>
        public static RegistryHive GetRegistryHive()
        {
            return InstallAppsInProgramData ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
        }
    }
}
