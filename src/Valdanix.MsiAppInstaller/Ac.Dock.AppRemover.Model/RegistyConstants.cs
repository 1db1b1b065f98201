using Valdanix.MsiAppInstaller;

namespace Ac.Dock.AppRemover.Model
{
    /// <summary>
    /// Registry key names: Software\Owner\LauncherName\(CurrentRevitVersion\Dock | Apps\RevitVersion | InstalledTools).
    /// </summary>
    public static class RegistyConstants
    {
        public const string Software = "Software";
        public const string Owner = "IXSATO";
        public const string LauncherName = "IXSATO Dock";
        public const string Apps = "Apps";
        public const string CurrentRevitVersion = AppInstallConstants.CurrentRevitVersion;
    }
}
