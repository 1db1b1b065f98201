/*
 * Stores a list of newsfeed ID strings as newsids.xml under the shared install folders.
 * DefaultNewsfeedIdsProvider acts as the factory that the XmlFileRepository receives for new
 * instances.
 */
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Repositories.Serialization;
using Valdanix.MsiAppInstaller.Models;
using System;
using System.Collections.Generic;
using System.IO;
using Valdanix.MsiAppInstaller;

namespace Valdanix.DrareVan.Data.DataProviders
{
    public class NewsFeedIdProvider
    {
        public List<string> NewsfeedIds { get; set; }

        public NewsFeedIdProvider()
        {
            // Starts empty, so a new instance, including the factory's, holds no IDs instead of a
            // null list.
            NewsfeedIds = [];
        }

        public static IRepository<NewsFeedIdProvider> ConstructRepository()
        {
            var newsFeedIdsFullPath = Path.Combine(
                AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData,
                    Environment.SpecialFolderOption.Create),
                AppInstallConstants.FolderDockTools,
                AppInstallConstants.CurrentRevitVersion,
                "newsids.xml");
            IXmlReader<NewsFeedIdProvider> xmlReader = new XmlFullReader<NewsFeedIdProvider>(newsFeedIdsFullPath);
            IFactory<NewsFeedIdProvider> settingsFactory = new DefaultNewsfeedIdsProvider();

            return new XmlFileRepository<NewsFeedIdProvider>(newsFeedIdsFullPath, xmlReader, settingsFactory);
        }
    }

    /// <summary>
    /// Despite its name this is the IFactory implementation; Construct only returns a provider with
    /// an empty list.
    /// </summary>
    public class DefaultNewsfeedIdsProvider : IFactory<NewsFeedIdProvider>
    {
        public NewsFeedIdProvider Construct()
        {
            return new NewsFeedIdProvider();
        }
    }
}
