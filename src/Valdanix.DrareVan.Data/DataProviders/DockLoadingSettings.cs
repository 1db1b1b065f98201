/*
 * Keeps four first-time-open flags, stored as DockLoadingSettings.xml under the shared install
 * root, FolderDockTools and CurrentRevitVersion folders. ConstructRepository joins that path and
 * gives it to both an XmlFullReader and an XmlFileRepository. It supplies
 * DefaultDockLoadingSettingsFactory to the repository as the source of fresh instances.
 */
using System;
using System.IO;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Repositories.Serialization;
using Valdanix.MsiAppInstaller.Models;
using Valdanix.MsiAppInstaller;

namespace Valdanix.DrareVan.Data.DataProviders
{
    /// <summary>
    /// Class that stores information about loading the ribbon icons. It needs to be persisted in the repository and created if it doesn't exist
    /// </summary>
    public class DockLoadingSettings
    {
        /// <summary>
        /// Every flag starts true, so an object built here and the factory default both have all
        /// four first-time flags set.
        /// </summary>
        public DockLoadingSettings()
        {
            DockOpenFirstTime = true;
            SmartBrowserFreeOpenFirstTime = true;
            SmartSelectFreeOpenFirstTime = true;
            CutOpeningFreeOpenFirstTime = true;
        }

        // Dock load settings
        public bool DockOpenFirstTime { get; set; }
        public bool SmartBrowserFreeOpenFirstTime { get; set; }
        public bool SmartSelectFreeOpenFirstTime { get; set; }
        public bool CutOpeningFreeOpenFirstTime { get; set; }

        public static IRepository<DockLoadingSettings> ConstructRepository()
        {
            var dockLoadingSettingsPath = Path.Combine(
                AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData,
                    Environment.SpecialFolderOption.Create),
                AppInstallConstants.FolderDockTools,
                AppInstallConstants.CurrentRevitVersion,
                "DockLoadingSettings.xml");
            IXmlReader<DockLoadingSettings> xmlReader = new XmlFullReader<DockLoadingSettings>(dockLoadingSettingsPath);
            IFactory<DockLoadingSettings> settingsFactory = new DefaultDockLoadingSettingsFactory();

            // Reader and repository share one path, so reads and writes go to the same file.
            return new XmlFileRepository<DockLoadingSettings>(dockLoadingSettingsPath, xmlReader, settingsFactory);
        }
    }

    public class DefaultDockLoadingSettingsFactory : IFactory<DockLoadingSettings>
    {
        /// <summary>
        /// Returns an instance with all four flags true, through the constructor above.
        /// </summary>
        public DockLoadingSettings Construct()
        {
            return new DockLoadingSettings();
        }
    }
}
