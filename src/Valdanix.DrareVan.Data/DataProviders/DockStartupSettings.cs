/*
 * Holds one flag for showing the dock on startup, persisted as DockStartupSettings.xml in the same
 * folder layout as the other dock settings files. ConstructRepository passes that path to an
 * XmlFullReader and an XmlFileRepository, with DefaultDockSartupSettingsFactory as the source of
 * new instances.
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
    /// Class that stores whether the dock is shown on startup. It needs to be persisted in the repository and created if it doesn't exist
    /// </summary>
    public class DockStartupSettings
    {
        /// <summary>
        /// Defaults to true through the initializer, so any new instance, including the factory's,
        /// has the dock shown on startup until this is set otherwise.
        /// </summary>
        public bool ShowDockOnStartup { get; set; } = true;

        public static IRepository<DockStartupSettings> ConstructRepository()
        {
            var dockStartupSettingsPath = Path.Combine(
                AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData,
                    Environment.SpecialFolderOption.Create),
                AppInstallConstants.FolderDockTools,
                AppInstallConstants.CurrentRevitVersion,
                "DockStartupSettings.xml");
            IXmlReader<DockStartupSettings> xmlReader = new XmlFullReader<DockStartupSettings>(dockStartupSettingsPath);
            IFactory<DockStartupSettings> settingsFactory = new DefaultDockSartupSettingsFactory();

            return new XmlFileRepository<DockStartupSettings>(dockStartupSettingsPath, xmlReader, settingsFactory);
        }
    }

    public class DefaultDockSartupSettingsFactory : IFactory<DockStartupSettings>
    {
        public DockStartupSettings Construct()
        {
            return new DockStartupSettings();
        }
    }
}
