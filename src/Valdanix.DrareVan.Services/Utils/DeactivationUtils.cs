using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.MsiAppInstaller;

namespace Valdanix.DrareVan.Services.Utils
{
    /// <summary>
    /// Licence keys deactivated on this machine, one a line in %AppData%\FolderDockTools\Dock\DeactivatedLicenses.txt.
    /// </summary>
    public static class DeactivationUtils
    {
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInstallConstants.FolderDockTools, "Dock", "DeactivatedLicenses.txt");

        public static List<string> GetDeactivatedLicensesKeys()
        {
            try
            {
                if (File.Exists(FilePath))
                    return File.ReadAllLines(FilePath).Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.Trim()).ToList();
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:5a1c7e20-93b4-4d6f-a8e2-7f0b3d9c1e45" + "\nUnexpected error occurred", ex);
            }
            return new List<string>();
        }

        public static void RemoveLicenseKeyFromFile(string key)
        {
            try
            {
                var keys = GetDeactivatedLicensesKeys();
                if (keys.RemoveAll(k => k == key) > 0)
                    File.WriteAllLines(FilePath, keys);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:c3e8f6a2-1b7d-4e59-9f04-2d6a8b5c7e13" + "\nUnexpected error occurred", ex);
            }
        }
    }
}
