using System;
using System.Linq;
using Ac.Dock.AppRemover.Model;
using Microsoft.Win32;

namespace Ac.Dock.AppRemover.Utils
{
    public static class RegistryUtils
    {
        private const string InstalledTools = "InstalledTools";

        /// <summary>
        /// The value as a string, or an empty string when the key or the value is missing.
        /// </summary>
        public static string RetrieveRegisterValue(RegistryKey baseKey, string keyName)
        {
            return baseKey?.GetValue(keyName)?.ToString() ?? string.Empty;
        }

        public static void CreateUpdateValueKey(RegistryKey baseKey, string keyName, string value)
        {
            baseKey.SetValue(keyName, value);
        }

        /// <summary>
        /// The current user's key listing the products whose trial or licence was used on this machine, created when missing.
        /// </summary>
        public static RegistryKey GetInstalledToolsRegistryKey()
        {
            return Registry.CurrentUser.CreateSubKey(string.Join("\\", RegistyConstants.Software, RegistyConstants.Owner, RegistyConstants.LauncherName, InstalledTools));
        }

        /// <summary>
        /// The key of the apps registered for a Revit version; on failure returns null and puts the reason in <paramref name="error"/>.
        /// </summary>
        public static RegistryKey GetAppsRegistryKey(RegistryHive registryHive, string revitVersion, bool writable, ref string error)
        {
            try
            {
                var path = string.Join("\\", RegistyConstants.Software, RegistyConstants.Owner, RegistyConstants.LauncherName, RegistyConstants.Apps, revitVersion);
                var baseKey = RegistryKey.OpenBaseKey(registryHive, RegistryView.Default);
                return writable ? baseKey.CreateSubKey(path) : baseKey.OpenSubKey(path, false);
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            return null;
        }

        /// <summary>
        /// The GUID's hex digits in upper case, usable as a registry value name.
        /// </summary>
        public static string TransformGuidToHexBasedString(string guid)
        {
            return new string((guid ?? string.Empty).Where(Uri.IsHexDigit).ToArray()).ToUpperInvariant();
        }
    }
}
