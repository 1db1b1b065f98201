using System;

namespace Valdanix.MsiAppInstaller
{
    public static class AppInstallConstants
    {
        public const string CurrentRevitVersion = "2024";
        public const string FolderDockTools = "IXSATO TOOLS";
        public const string PackIconFolder = "PackIcons";

        /// <summary>
        /// ProgramData when the apps are installed for all users, otherwise the user's roaming AppData.
        /// </summary>
        public static string GetRootFolderForInstall(bool installAppsInProgramData, Environment.SpecialFolderOption option)
        {
            return Environment.GetFolderPath(installAppsInProgramData
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.ApplicationData, option);
        }
    }
}
