/*
 * Defines a persisted list of app identifier strings and the wiring that loads and saves it as
 * DelayedAppsForUninstall.xml. ConstructRepository builds the file path, then hands that same path
 * to an XmlFullReader and an XmlFileRepository, along with a factory that yields an instance
 * holding an empty list.
 */
namespace Valdanix.DrareVan.Data.DataProviders;

using Valdanix.MsiAppInstaller;
using Valdanix.DrareVan.Repositories.Serialization;
using Valdanix.DrareVan.Repositories;
using System;
using System.Collections.Generic;
using System.IO;

public class DelayedUninstallAppsProvider
{
    public List<string> AppsToUninstall { get; set; }

    public DelayedUninstallAppsProvider()
    {
        // Starts with an empty list rather than null, and the factory below builds its default
        // instance through this constructor.
        AppsToUninstall = [];
    }

    public static IRepository<DelayedUninstallAppsProvider> ConstructRepository()
    {
        // The root folder depends on SettingsModel.InstallAppsInProgramData, so the same file name
        // lands under a different root when that setting changes.
        var delayedAppsForUninstallPath = Path.Combine(
            AppInstallConstants.GetRootFolderForInstall(
                MsiAppInstaller.Models.SettingsModel.InstallAppsInProgramData, Environment.SpecialFolderOption.Create),
            AppInstallConstants.FolderDockTools,
            AppInstallConstants.CurrentRevitVersion,
            "DelayedAppsForUninstall.xml");
        IXmlReader<DelayedUninstallAppsProvider> xmlReader = new XmlFullReader<DelayedUninstallAppsProvider>(delayedAppsForUninstallPath);
        IFactory<DelayedUninstallAppsProvider> settingsFactory = new DefaultDelayedUninstallSettingsFactory();

        return new XmlFileRepository<DelayedUninstallAppsProvider>(delayedAppsForUninstallPath, xmlReader, settingsFactory);
    }
}

public class DefaultDelayedUninstallSettingsFactory : IFactory<DelayedUninstallAppsProvider>
{
    public DelayedUninstallAppsProvider Construct()
    {
        return new DelayedUninstallAppsProvider();
    }
}
