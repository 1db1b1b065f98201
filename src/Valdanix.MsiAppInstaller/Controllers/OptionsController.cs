/*
 * Reads and writes the dock's settings as string values under a per-Revit-version "Dock" registry
 * key, copying them between the registry and the static SettingsModel. GetDockSettingsKey walks
 * the Software, vendor, launcher, Revit version and Dock subkeys in the chosen hive, creating any
 * that are missing, and every reader and setter goes through it. Readers fall back to the current
 * SettingsModel value when a key or value is absent or access throws, and most writers swallow
 * errors. InstallAppsInProgramData is read from LocalMachine first, can then be raised to true by
 * the value in the selected hive, and is written back only to LocalMachine.
 */
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Utils;
using Valdanix.MsiAppInstaller.Models;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;

namespace Valdanix.MsiAppInstaller.Controllers
{
    public class OptionsController
    {
        /// <summary>
        /// Loads each setting into SettingsModel, passing the setting's current value as the
        /// default so that anything unreadable keeps its value. The LocalMachine flag is read first
        /// because the value in the selected hive below uses it as its default.
        /// </summary>
        public static void RetrieveOptionsFromRegister(Session session = null)
        {
            // Retrieve LocalMachine install boolean
            SettingsModel.InstallAppsInProgramData = RetrieveBoolValue(GetDockSettingsKey(writable: false, RegistryHive.LocalMachine), "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData);
            session?.Log($"TOOlS4BIM DOCK : Extracted from local machine registry settings for Local Machine : {SettingsModel.InstallAppsInProgramData}");

            // The remaining settings come from whichever hive SettingsModel.GetRegistryHive picks.
            // This key is also the second source of InstallAppsInProgramData.
            var baseKey = GetDockSettingsKey(writable: false, SettingsModel.GetRegistryHive());
            SettingsModel.RunDockOnRevitStartup = RetrieveBoolValue(baseKey, "DockDefaultVisible", SettingsModel.RunDockOnRevitStartup);
            SettingsModel.UseNetworkLicences = RetrieveBoolValue(baseKey, "UseNetworkLicences", SettingsModel.UseNetworkLicences);
            SettingsModel.UpdateRegistryEntryForValrizoTools = RetrieveBoolValue(baseKey, "UpdateRegistryEntryForValrizoTools", SettingsModel.UpdateRegistryEntryForValrizoTools);
            SettingsModel.UpdateRegistryEntryForValrizoToolsPath = RetrieveStringValue(baseKey, "UpdateRegistryEntryForValrizoToolsPath", SettingsModel.UpdateRegistryEntryForValrizoToolsPath);
            
            session?.Log($"TOOlS4BIM DOCK : Before extracting from user settings for Local Machine : {SettingsModel.InstallAppsInProgramData}");

            // Retrieve user install boolean
            var InstallAppsInProgramData = RetrieveBoolValue(baseKey, "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData, session);
            
            session?.Log($"TOOlS4BIM DOCK : Extracted from user registry settings for Local Machine : {InstallAppsInProgramData}");

            // The second value can only switch the flag on, so true in either hive wins. For
            // example, LocalMachine "True" with "False" here leaves true, and LocalMachine "False"
            // with "True" here gives true.
            if (InstallAppsInProgramData)
            {
                // User has set install in to all users mode
                SettingsModel.InstallAppsInProgramData = InstallAppsInProgramData;
            }

            SettingsModel.StoreTabVisible = RetrieveBoolValue(baseKey, "StoreTabVisible", SettingsModel.StoreTabVisible);

            // Text that TryParse rejects leaves the current UpdateActionSetting.
            SettingsModel.UpdateActionSetting = RetrieveEnumValue(baseKey, "UpdateSettings", SettingsModel.UpdateActionSetting);
        }


        /// <summary>
        /// Reads only the LocalMachine flag, leaves it unchanged when the key cannot be obtained,
        /// and ignores any exception.
        /// </summary>
        private static void RetrieveOptionsFromRegisterForLocalMachine()
        {
            try
            {
                var localMachineKey = GetDockSettingsKey(writable: false, RegistryHive.LocalMachine);

                if (localMachineKey != null)
                {
                    // Retrieve LocalMachine install boolean
                    SettingsModel.InstallAppsInProgramData = RetrieveBoolValue(localMachineKey, "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData);
                }
            }
            catch { }
        }

        /// <summary>
        /// Only the exact text "True", as written by bool.ToString, yields true, so a stored "true"
        /// or "1" yields false. The "NotFound" sentinel marks an absent value, so a stored string
        /// "NotFound" is also treated as absent. A null key also returns defaultValue.
        /// </summary>
        private static bool RetrieveBoolValue(RegistryKey baseKey, string keyName, bool defaultValue, Session session = null)
        {
            try
            {
                if (baseKey != null)
                {
                    session?.Log("TOOlS4BIM DOCK : Extracting value from " + baseKey.Name + " for key " + keyName);

                    // A non-string value, such as a DWORD boxed as int, makes this cast throw, and
                    // the catch then returns defaultValue.
                    var keyValue = (string)baseKey.GetValue(keyName, "NotFound");

                    session?.Log("TOOlS4BIM DOCK : Extracted value for " + keyName + " : " + keyValue);


                    if (keyValue != "NotFound")
                    {
                        return keyValue == "True";
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
                else
                {
                    session?.Log("TOOlS4BIM DOCK :basekey is null");
                }
            }
            catch
            {
                // do nothing
            }

            return defaultValue;
        }

        /// <summary>
        /// Same lookup as RetrieveBoolValue, but it returns the stored text unchanged, including an
        /// empty string. Only an absent value, a null key or a thrown exception returns
        /// defaultValue.
        /// </summary>
        private static string RetrieveStringValue(RegistryKey baseKey, string keyName, string defaultValue, Session session = null)
        {
            try
            {
                if (baseKey != null)
                {
                    session?.Log("TOOlS4BIM DOCK : Extracting value from " + baseKey.Name + " for key " + keyName);

                    var keyValue = (string)baseKey.GetValue(keyName, "NotFound");

                    session?.Log("TOOlS4BIM DOCK : Extracted value for " + keyName + " : " + keyValue);


                    if (keyValue != "NotFound")
                    {
                        return keyValue;
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
                else
                {
                    session?.Log("TOOlS4BIM DOCK :basekey is null");
                }
            }
            catch
            {
                // do nothing
            }

            return defaultValue;
        }

        /// <summary>
        /// Restores a setting that WriteOptionsToRegister stored with ToString, for example "Auto".
        /// This TryParse overload is case-sensitive, and any text it rejects falls through to the
        /// final return of defaultValue.
        /// </summary>
        static UpdateAction RetrieveEnumValue(RegistryKey BaseKey, string KeyName, UpdateAction defaultValue)
        {
            try
            {
                if (BaseKey != null)
                {
                    var keyValue = (string)BaseKey.GetValue(KeyName, "NotFound");

                    if (keyValue != "NotFound")
                    {
                        // The initial value is overwritten by TryParse whether or not the parse
                        // succeeds.
                        var result = UpdateAction.Allow;
                        if(Enum.TryParse(keyValue, out result))
                        {
                            return result;
                        }
                    }
                    else
                    {
                        return defaultValue;
                    }
                }

            }
            catch { }
            return defaultValue;
        }

        /// <summary>
        /// Writes four settings to the selected hive and InstallAppsInProgramData only to
        /// LocalMachine. The Valrizo tool settings are not written here. If the first key is null,
        /// SetValue throws, and the catch then skips all remaining writes, including the
        /// LocalMachine one.
        /// </summary>
        public static void WriteOptionsToRegister()
        {
            try
            {
                var baseKey = OptionsController.GetDockSettingsKey(writable: true, SettingsModel.GetRegistryHive());
                OptionsController.CreateUpdateValueKey(baseKey, "DockDefaultVisible", SettingsModel.RunDockOnRevitStartup.ToString());
                OptionsController.CreateUpdateValueKey(baseKey, "UseNetworkLicences", SettingsModel.UseNetworkLicences.ToString());
                OptionsController.CreateUpdateValueKey(baseKey, "StoreTabVisible", SettingsModel.StoreTabVisible.ToString());
                OptionsController.CreateUpdateValueKey(baseKey, "UpdateSettings", SettingsModel.UpdateActionSetting.ToString());

                // Without access to LocalMachine, RetrieveCreateRegisterKey returns null and this
                // write is skipped.
                baseKey = OptionsController.GetDockSettingsKey(true, RegistryHive.LocalMachine);
                if (baseKey != null)
                {
                    OptionsController.CreateUpdateValueKey(baseKey, "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData.ToString());
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true only when the LocalMachine key was obtained and the write did not throw.
        /// SettingsModel itself is not changed. Session must not be null, because the first Log
        /// call would throw and the outer catch would return false.
        /// </summary>
        public static bool SetInstallAppsInProgramData(bool value, Session session)
        {
            var result = false;
            try
            {
                // Logs the model's current value, not the new value.
                session.Log($"TOOlS4BIM DOCK : Settings for local machine is set to : {SettingsModel.InstallAppsInProgramData}");

                try
                {
                    session.Log("TOOlS4BIM DOCK : Setting for local machine");
                    var LocalMachineKey = GetDockSettingsKey(writable: true, RegistryHive.LocalMachine, session);
                    if (LocalMachineKey != null)
                    {
                        CreateUpdateValueKey(LocalMachineKey, "InstallAppsInProgramData", value.ToString());
                        result = true;
                    }
                    else
                    {
                        session?.Log("TOOlS4BIM DOCK : SetInstallAppsInProgramData : Could not access LocalMachine registry. In order to change this settings - Administrator rights are required and installation must be \"Run As Administrator\".");
                    }
                }
                catch { }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Resolves Software\Owner\LauncherName\CurrentRevitVersion\Dock in the hive, opening or
        /// creating each level. It logs which level failed and returns null if any level fails or
        /// anything throws. Even with writable false, missing levels are created, so readers can
        /// also build the key tree.
        /// </summary>
        public static RegistryKey GetDockSettingsKey(bool writable, RegistryHive registryHive = RegistryHive.CurrentUser, Session session = null)
        {
            try
            {
                var BaseKey = OptionsController.GetBaseRegisterKey(registryHive);
                if (BaseKey != null)
                {
                    var softwareKey = RetrieveCreateRegisterKey(BaseKey, RegistyConstants.Software, writable, session);

                    if (softwareKey != null)
                    {
                        var vendorKey = RetrieveCreateRegisterKey(softwareKey, RegistyConstants.Owner, writable, session);

                        if (vendorKey != null)
                        {
                            var launcherKey = RetrieveCreateRegisterKey(vendorKey, RegistyConstants.LauncherName, writable, session);

                            if (launcherKey != null)
                            {
                                var revitVersionKey = RetrieveCreateRegisterKey(launcherKey, AppInstallConstants.CurrentRevitVersion, writable, session);

                                if (revitVersionKey != null)
                                {
                                    return RetrieveCreateRegisterKey(revitVersionKey, "Dock", writable, session);
                                }
                                else
                                {
                                   session?.Log($"TOOlS4BIM DOCK: Dock { AppInstallConstants.CurrentRevitVersion } registry key not found");
                                }
                             
                            }
                            else
                            {
                                session?.Log("TOOlS4BIM DOCK: Dock registry key not found");
                            }
                        }
                        else
                        {
                            session?.Log("TOOlS4BIM DOCK: Vendor registry key not found");
                        }
                    }
                    else
                    {
                        session?.Log("TOOlS4BIM DOCK: Software registry key not found");
                    }
                }
                else
                {
                    session?.Log("TOOlS4BIM DOCK: Base registry key not found");
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Always uses CurrentUser, whatever GetRegistryHive returns. The date is stored in the
        /// current culture's format, which GetLattestNewsDate parses back in the same culture.
        /// </summary>
        public static void SetLattestNewsDate(DateTime date)
        {
            try
            {
                var dockKey = GetDockSettingsKey(writable: true, RegistryHive.CurrentUser);
                CreateUpdateValueKey(dockKey, "LastNewsDate", date.ToString());
            }
            catch { }
        }

        /// <summary>
        /// A missing value, an unparseable value or any exception yields DateTime.Now, so callers
        /// cannot tell "never set" from "set just now".
        /// </summary>
        public static DateTime GetLattestNewsDate()
        {
            try
            {
                var dockKey = GetDockSettingsKey(writable: true, RegistryHive.CurrentUser);
                var lastNews = DateTime.Now;
                if (DateTime.TryParse(RegistryUtils.RetrieveRegisterValue(dockKey, "LastNewsDate"),out lastNews))
                {
                    return lastNews;
                }
            }
            catch { }

            return DateTime.Now;
        }

        /// <summary>
        /// Any failure, including a null key, is swallowed here.
        /// </summary>
        public static void SetUseNetwork(bool useNetwork)
        {
            try
            {
                var dockKey = GetDockSettingsKey(writable: true, SettingsModel.GetRegistryHive());
                CreateUpdateValueKey(dockKey, "UseNetworkLicences", useNetwork.ToString());
            }
            catch { }
        }

        /// <summary>
        /// This setter and those below have no try/catch, so when GetDockSettingsKey returns null,
        /// CreateUpdateValueKey throws NullReferenceException to the caller.
        /// </summary>
        public static void SetStoreTabVisible(bool value)
        {
            var dockKey = GetDockSettingsKey(writable: true, SettingsModel.GetRegistryHive());
             CreateUpdateValueKey(dockKey, "StoreTabVisible", value.ToString());
        }

        /// <summary>
        /// The text is stored as given. RetrieveEnumValue restores it only if it is a UpdateAction
        /// name such as "Disallow".
        /// </summary>
        public static void SetUpdatePermissions(string value)
        {
            var dockKey = GetDockSettingsKey(writable: true, SettingsModel.GetRegistryHive());
             CreateUpdateValueKey(dockKey, "UpdateSettings", value);
        }

        public static void SetDockDefaultVisible(bool value)
        {
            var dockKey = GetDockSettingsKey(writable: true, SettingsModel.GetRegistryHive());
             CreateUpdateValueKey(dockKey, "DockDefaultVisible", value.ToString());
        }

        public static void SetValrizoToolsUpdateValue(bool value)
        {
            var dockKey = GetDockSettingsKey(writable: true, SettingsModel.GetRegistryHive());
             CreateUpdateValueKey(dockKey, "UpdateRegistryEntryForValrizoTools", value.ToString());
        }

        public static void SetValrizoToolsPathValue(string value)
        {
            var dockKey = GetDockSettingsKey(writable: true, SettingsModel.GetRegistryHive());
             CreateUpdateValueKey(dockKey, "UpdateRegistryEntryForValrizoToolsPath", value);
        }


        /// <summary>
        /// Opens the subkey with the requested access, or creates it when it is absent. Creating a
        /// subkey under a parent opened read-only throws, and a null BaseKey also throws. Both are
        /// logged with the stack trace and return null, which ends the GetDockSettingsKey walk.
        /// </summary>
        private static RegistryKey RetrieveCreateRegisterKey(RegistryKey BaseKey, string KeyName, bool writable, Session session = null)
        {
            try
            {
                var registerKey = BaseKey.OpenSubKey(KeyName, writable);
                var keyFound = registerKey != null;
                session?.Log($"TOOlS4BIM DOCK : Registry key {KeyName} was found : {keyFound}");

                if (registerKey != null)
                {
                    return registerKey;
                }

                // CreateSubKey returns a writable key whatever writable was requested.
                return BaseKey.CreateSubKey(KeyName);
            }
            catch (Exception e)
            {
                session?.Log("ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key " + KeyName + " access error:\n" + e.Message + ".\nStack trace:\n" + e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// The 64-bit view is forced only when RevitBitVersion is exactly "64-bit". Otherwise the
        /// process's default view is used, which for a 32-bit process is the 32-bit view.
        /// </summary>
        private static RegistryKey GetBaseRegisterKey(RegistryHive registryHive = RegistryHive.CurrentUser)
        {
            try
            {
                if (SettingsModel.RevitBitVersion == "64-bit")
                {
                    return RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
                }
                return RegistryKey.OpenBaseKey(registryHive, RegistryView.Default);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// No null check and no catch. A string value is stored as REG_SZ, which the Retrieve
        /// readers can cast back to string.
        /// </summary>
        public static void CreateUpdateValueKey(RegistryKey BaseKey, string KeyName, string value)
        {
            BaseKey.SetValue(KeyName, value);
        }
    }
}
