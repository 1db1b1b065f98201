/*
 * Wraps a single DockSettingsModel so it can be stored as DockSettings.xml under the shared
 * install folders. DefaultDockSettingsFactory supplies new instances to the XmlFileRepository.
 */
using System;
using System.IO;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Repositories.Serialization;
using Valdanix.MsiAppInstaller.Models;
using Valdanix.MsiAppInstaller;


namespace Valdanix.DrareVan.Data.DataProviders
{
    public class DockSettingsProvider
    {
        //Needed for serialization
        public DockSettingsProvider()
        {
        }

        /// <summary>
        /// The constructor leaves this null, so a factory-made instance has no settings model, and
        /// callers must check for null before use.
        /// </summary>
        public DockSettingsModel DockSettings { get; set; }

        public static IRepository<DockSettingsProvider> ConstructRepository()
        {
            var dockSettingsFullPath = Path.Combine(
                AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData,
                    Environment.SpecialFolderOption.Create),
                AppInstallConstants.FolderDockTools,
                AppInstallConstants.CurrentRevitVersion,
                "DockSettings.xml");
            IXmlReader<DockSettingsProvider> xmlReader = new XmlFullReader<DockSettingsProvider>(dockSettingsFullPath);
            IFactory<DockSettingsProvider> settingsFactory = new DefaultDockSettingsFactory();

            // The path is used by both the XmlFullReader and the repository, keeping load and save
            // on one file.
            return new XmlFileRepository<DockSettingsProvider>(dockSettingsFullPath, xmlReader, settingsFactory);
        }
    }

    public class DefaultDockSettingsFactory : IFactory<DockSettingsProvider>
    {
        public DockSettingsProvider Construct()
        {
            return new DockSettingsProvider();
        }
    }
}
