/*
 * Supplies the file location and repository for MetricsCollectionConfiguration.
 * MetricsSettingsController uses them to check whether its user config exists and to load and save
 * it.
 */
namespace Valdanix.DrareVan.Data.DataProviders
{
    using System.IO;
    using Valdanix.DrareVan.Repositories;
    using Valdanix.MsiAppInstaller.Models;
    using Valdanix.DrareVan.Repositories.Serialization;
    using Valdanix.MsiAppInstaller;

    public class MetricsSettingsRepositoryProvider
    {
        /// <summary>
        /// Computed once in the static initializer from the install root, FolderDockTools,
        /// CurrentRevitVersion and MetricsCollectionConfiguration.FileName. Because it is a mutable
        /// public field, ConstructRepository uses whatever value it holds at the moment of the
        /// call.
        /// </summary>
        public static string UserConfigFullPath = Path.Combine(
            AppInstallConstants.GetRootFolderForInstall(Valdanix.MsiAppInstaller.Models.SettingsModel.InstallAppsInProgramData,
                System.Environment.SpecialFolderOption.Create),
            AppInstallConstants.FolderDockTools,
            AppInstallConstants.CurrentRevitVersion,
            MetricsCollectionConfiguration.FileName);

        public static IRepository<MetricsCollectionConfiguration> ConstructRepository()
        {
            IXmlReader<MetricsCollectionConfiguration> xmlReader = new XmlFullReader<MetricsCollectionConfiguration>(UserConfigFullPath);
            IFactory<MetricsCollectionConfiguration> settingsFactory = new DefaultSettingsFactory();

            return new XmlFileRepository<MetricsCollectionConfiguration>(UserConfigFullPath, xmlReader, settingsFactory);
        }

        /// <summary>
        /// Yields a plain new configuration; no values are read from the default file beside the
        /// assembly.
        /// </summary>
        public class DefaultSettingsFactory : IFactory<MetricsCollectionConfiguration>
        {
            public MetricsCollectionConfiguration Construct()
            {
                return new MetricsCollectionConfiguration();
            }
        }
    }
}
