/*
 * Stores an integer per app, keyed by AppNameAndGuid, in a SerializableDictionary persisted as
 * RecentlyUsedAppsOrder.xml under the shared install folders. ConstructRepository hands that path
 * to an XmlFullReader and an XmlFileRepository, with DefaultRecentlyUsedAppsOrderFactory producing
 * empty instances.
 */
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Repositories.Serialization;
using Valdanix.MsiAppInstaller.Models;
using System;
using System.IO;
using Valdanix.MsiAppInstaller;

namespace Valdanix.DrareVan.Data.DataProviders
{
    /// <summary>
    /// AppNameAndGuid does not override Equals or GetHashCode, so as a dictionary key it matches
    /// only the same object; two instances with equal Guid and Name count as separate entries.
    /// </summary>
    public class AppNameAndGuid
    {
        public AppNameAndGuid()
        {
        }

        /// <summary>
        /// Takes the GUID first and the name second, the reverse of the property order.
        /// </summary>
        public AppNameAndGuid(string guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        public string Name { get; set; }

        public string Guid { get; set; }
    }

    public class RecentlyUsedAppsOrderProvider
    {
        public RecentlyUsedAppsOrderProvider()
        {
            RecentlyUsedApps = [];
        }

        public SerializableDictionary<AppNameAndGuid, int> RecentlyUsedApps { get; set; }

        public static IRepository<RecentlyUsedAppsOrderProvider> ConstructRepository()
        {
            var recentlyUsedAppsOrderPath = Path.Combine(
                AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData,
                    Environment.SpecialFolderOption.Create),
                AppInstallConstants.FolderDockTools,
                AppInstallConstants.CurrentRevitVersion,
                "RecentlyUsedAppsOrder.xml");
            IXmlReader<RecentlyUsedAppsOrderProvider> xmlReader = new XmlFullReader<RecentlyUsedAppsOrderProvider>(recentlyUsedAppsOrderPath);
            IFactory<RecentlyUsedAppsOrderProvider> settingsFactory = new DefaultRecentlyUsedAppsOrderFactory();

            return new XmlFileRepository<RecentlyUsedAppsOrderProvider>(recentlyUsedAppsOrderPath, xmlReader, settingsFactory);
        }
    }

    public class DefaultRecentlyUsedAppsOrderFactory : IFactory<RecentlyUsedAppsOrderProvider>
    {
        public RecentlyUsedAppsOrderProvider Construct()
        {
            return new RecentlyUsedAppsOrderProvider();
        }
    }
}
