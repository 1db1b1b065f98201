/*
 * Uninstalls one app given its Guid. It finds the app among the features of the repository's
 * products and collects its install folders and a data folder derived from AppConfigLocation,
 * under either the common or the per-user tools root. It checks that the apps registry key can be
 * opened, then removes the app's registry information through UninstallService. Folders are
 * deleted only when that removal reports Success. Failures are logged and published as
 * ErrorOccuredEvent through the event aggregator instead of being thrown.
 */
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Utils;
using Valdanix.MsiAppInstaller.Models;
using Valdanix.MsiAppInstaller;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prism.Events;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.Installation;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.DrareVan.Themes;
using Valdanix.DrareVan.Mui;

namespace Valdanix.DrareVan.Data.Repositories
{
    public class UninstallAppController
    {
        private IAppRepository _installedAppRepo;
        private IEventAggregator _eventAggregator;

        public UninstallAppController(IAppRepository installedAppRepo, IEventAggregator eventAggregator)
        {
            _installedAppRepo = installedAppRepo;
            _eventAggregator = eventAggregator;
        }

        public void UninstallApp(string appGuid)
        {
            AppModel installedApp = null;
            
            try
            {
                // An app can be a feature of several products, so features are flattened and the
                // first exact, case-sensitive Guid match is taken. With no match the method does
                // nothing and publishes nothing.
                installedApp = _installedAppRepo.GetAllProducts().SelectMany(f => f.Features).Distinct().FirstOrDefault(x => x.Guid == appGuid);

                if (installedApp != null)
                {
                    List<string> foldersToDelete = new List<string>();

                    #region Find local app dir
                    if (SettingsModel.InstallAppsInProgramData)
                    {
                        var revitVersionPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                 AppInstallConstants.FolderDockTools,
                                 Models.Constants.DockConstant.CurrentRevitVersion);

                        var appInstallPath = Path.Combine(revitVersionPath, installedApp.Name);
                        if (Directory.Exists(appInstallPath))
                        {
                            foldersToDelete.Add(appInstallPath);
                        }

                        // to remove all app data that was added during app initialize e.g. when PieChart app is added some folder were added to "...AdskDockTools\2022\Pie Chart 2022"
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(installedApp.AppConfigLocation))
                            {
                                // The data folder name is the path segment two places after the
                                // tools folder segment. For example, segments [C:, Root, T, V, D,
                                // x.cfg] with T equal to FolderDockTools give index 2, so "D" is
                                // joined to revitVersionPath. An index of -1 or 0 is rejected. An
                                // index past the end throws, and the catch leaves the data folder
                                // out.
                                var appConfigPaths = installedApp.AppConfigLocation.Split('\\').ToList();

                                var appFolderLocation = appConfigPaths.FindIndex(p => p == AppInstallConstants.FolderDockTools);
                                if (appFolderLocation > 0)
                                {
                                    var dataFolderPath = Path.Combine(revitVersionPath, appConfigPaths[appFolderLocation + 2]);

                                    if (Directory.Exists(dataFolderPath))
                                    {
                                        foldersToDelete.Add(dataFolderPath);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                    else
                    {
                        var revitVersionPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                 AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion);

                        var appInstallPath = Path.Combine(revitVersionPath, installedApp.Name);
                        // The per-user root may hold the app under its plain name or with the
                        // version appended, for example "Tool" and "Tool V"; each one that exists
                        // is queued.
                        var appInstallPathWithVersion = Path.Combine(revitVersionPath, installedApp.Name + " " + AppInstallConstants.CurrentRevitVersion);

                        if (Directory.Exists(appInstallPath))
                        {
                            foldersToDelete.Add(appInstallPath);
                        }

                        if (Directory.Exists(appInstallPathWithVersion))
                        {
                            foldersToDelete.Add(appInstallPathWithVersion);
                        }

                        // to remove all app data that was added during app initialize e.g. when PieChart app is added some folder were added to "...AdskDockTools\2021\Pie Chart 2021"
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(installedApp.AppConfigLocation))
                            {
                                var appConfigPaths = installedApp.AppConfigLocation.Split('\\').ToList();

                                var appFolderLocation = appConfigPaths.FindIndex(p => p == AppInstallConstants.FolderDockTools);
                                if (appFolderLocation > 0)
                                {
                                    var dataFolderPath = Path.Combine(revitVersionPath, appConfigPaths[appFolderLocation + 2]);

                                    if (Directory.Exists(dataFolderPath))
                                    {
                                        foldersToDelete.Add(dataFolderPath);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // ignore
                        }
                    }

                    string error = "";
                    // Opening the key serves only as a check and its return value is ignored. A
                    // non-empty error stops the uninstall before any registry or folder change and
                    // publishes a message that includes the app name when there is one.
                    RegistryUtils.GetAppsRegistryKey(SettingsModel.GetRegistryHive(), installedApp.RevitVersion, false, ref error);

                    if (!String.IsNullOrWhiteSpace(error))
                    {
                        if (!string.IsNullOrWhiteSpace(installedApp.Name))
                        {
                            _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                            { Message = String.Format(MuiHelper.TranslateText("messageUninstallError","Unexpected app's {0} uninstall error occurred:\n{1}"), installedApp.Name, error) });
                        }
                        else
                        {
                            _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                            { Message = String.Format(MuiHelper.TranslateText("messageUnexpectedUninstallError","Unexpected app uninstall error occurred:\n{0}"), error)});
                        }
                        return;
                    }

                    #endregion

                    UninstallService uninstallService = new UninstallService();

                    var appGuidList = new List<string> { installedApp.Guid};
                    var keysToRemove = new List<string> { RegistyConstants.Software, RegistyConstants.Owner, RegistyConstants.LauncherName, RegistyConstants.Apps, installedApp.RevitVersion };

                    // Any result other than Success leaves the folders in place and publishes
                    // nothing.
                    if (uninstallService.DeleteRegistryInformation(IsUserAdmin: false, InstallAppsInProgramData: SettingsModel.InstallAppsInProgramData, appGuidList, keysToRemove) == InstallResult.Success)
                    {
                        DeleteFolders(foldersToDelete, showExceptionMessage: true);
                    }
                }
            }
            catch (Exception ex)
            {
                // installedApp is still null when the exception came from the lookup itself, so
                // the message falls back to the nameless text.
                if (installedApp != null && !String.IsNullOrWhiteSpace(installedApp.Name))
                {
                    LoggerInternal.WriteLine("ErrId:bb07eb2752e440e48e14583292ea8a84\nUnexpected app " + installedApp.Name + " uninstall error occurred", ex);
                    _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                    { Message = String.Format(MuiHelper.TranslateText("messageUninstallError", "Unexpected app {0} uninstall error occurred:\n{1}"), installedApp.Name, ex.Message) });
                }
                else
                {
                    LoggerInternal.WriteLine("ErrId:9ba560daff794606b4dabd82272d6240\nUnexpected app uninstall error occurred", ex);
                    _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                    {Message = String.Format( MuiHelper.TranslateText("messageUnexpectedUninstallError","Unexpected app uninstall error occurred:\n{0}"), ex.Message) });
                }
            }
        }

        /// <summary>
        /// Deletes each listed folder recursively, checking existence again because the folders
        /// were collected earlier. A null or empty list does nothing. An exception from
        /// Directory.Delete stops the loop, folders already removed stay removed, and the exception
        /// reaches the caller, which is the catch in UninstallApp when called from there.
        /// </summary>
        public void DeleteFolders(List<string> foldersToDelete, bool showExceptionMessage)
        {
            if (foldersToDelete != null && foldersToDelete.Count > 0)
            {
                foreach (var folderToDelete in foldersToDelete)
                {
                    if (!string.IsNullOrWhiteSpace(folderToDelete) && Directory.Exists(folderToDelete))
                    {
                        Directory.Delete(folderToDelete, true);
                    }
                }
            }
        }
    }
}
