/*
 * Holds the list of maintenance license records that is kept in a local XML file.
 * ConstructRepository builds the XML file repository that loads and saves this object.
 */
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Models;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Repositories.Serialization;
using System;
using System.Collections.Generic;
using System.IO;

namespace Valdanix.DrareVan.Activation.Services.LicenseKeyInfoPersistance
{
    public class LicensesKeysInfo
    {
        public static IRepository<LicensesKeysInfo> ConstructRepository()
        {
            // The file lives under the install root chosen by the InstallAppsInProgramData setting
            // (folder created if missing), then the tools folder and the current Revit version, so
            // each Revit version has its own file.
            string path = Path.Combine(AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData, Environment.SpecialFolderOption.Create), AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion,  "LocalLicenseKeysInformation.xml");
            var reader = new XmlFullReader<LicensesKeysInfo>(path);
            return new XmlFileRepository<LicensesKeysInfo>(path, reader);
        }

        /// <summary>
        /// Starts as an empty list so a new instance never exposes null.
        /// </summary>
        public List<MaintenanceLicenseModel> LicsKeysInfos { get; set; } = new List<MaintenanceLicenseModel>();
    }
}
