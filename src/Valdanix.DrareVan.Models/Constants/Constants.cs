using System;
using Valdanix.MsiAppInstaller;

namespace Valdanix.DrareVan.Models.Constants
{
    /// <summary>
    /// Constants of the Dock itself.
    /// </summary>
    public static class DockConstant
    {
        /// <summary>Revit version of this Dock build; one value with the installer's.</summary>
        public const string CurrentRevitVersion = AppInstallConstants.CurrentRevitVersion;
        public const string FolderDockTools = AppInstallConstants.FolderDockTools;
        /// <summary>Version of the running Dock, sent to the web services.</summary>
        public static readonly string DockVersion = typeof(DockConstant).Assembly.GetName().Version.ToString();
        /// <summary>Login of the Windows session running Revit.</summary>
        public static readonly string SessionLoginUserId = Environment.UserDomainName + "\\" + Environment.UserName;
        public static readonly string SessionUserName = Environment.UserName;
    }

    /// <summary>
    /// GUIDs (lower case) of the store items the Dock treats specially; the catalogue uses the same.
    /// </summary>
    public static class AppGuid
    {
        public const string HolixaForRevit = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f01";
        public const string VelriviaApps = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f02";
        public const string VelriviaFree = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f03";
        public const string SmartBrowserFree = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f04";
        public const string SmartBrowserSimple = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f05";
        public const string SmartBrowserPro = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f06";
        public const string SmartBrowserPower = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f07";
        public const string SmartSelect = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f08";
        public const string CutOpeningFree = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f09";
        public const string BimaxonIcs = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f0a";
        public const string LibraryManager = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f0b";
        public const string PanelPacker = "3f6f1c52-8a0e-4d6b-9c1e-2b7a4d5e6f0c";
    }

    /// <summary>
    /// Names of the free tools the Dock opens itself.
    /// </summary>
    public static class AppName
    {
        public const string SmartBrowserFree = "SmartBrowser Free";
        public const string SmartSelect = "SmartSelect";
        public const string CutOpeningFree = "CutOpening Free";
    }

    /// <summary>
    /// Licence short names (AppShortName) the Dock treats specially.
    /// </summary>
    public static class AppShortName
    {
        public const string SmartBrowserFree = "SBRF";
        public const string BimaxonIcs = "BICS";
    }

    /// <summary>
    /// Tools installed outside the Dock (their own bundle in ApplicationPlugins).
    /// </summary>
    public enum ExternalTool
    {
        ValrizoToolsForRevit,
        HolixaForRevit = ValrizoToolsForRevit
    }
}
