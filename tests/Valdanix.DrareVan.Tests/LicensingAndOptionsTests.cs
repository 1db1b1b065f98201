using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Controllers;
using Valdanix.MsiAppInstaller.Models;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    [Collection(WebStandIn.Collection)] // shares SettingsModel and the Dock registry keys with the tests there
    public class LicensingAndOptionsTests
    {
        [Fact]
        public void MachineWideInstallChoiceOfTheMsiCustomActionWinsOverTheUsers()
        {
            try
            {
                // The Dock's MSI custom action sets "install for all users" on the machine; the user's "False" does not undo it.
                OptionsController.CreateUpdateValueKey(OptionsController.GetDockSettingsKey(true, RegistryHive.CurrentUser), "InstallAppsInProgramData", "False");
                var session = new Session();
                Assert.True(OptionsController.SetInstallAppsInProgramData(true, session));
                OptionsController.RetrieveOptionsFromRegister(session);

                Assert.True(SettingsModel.InstallAppsInProgramData);
            }
            finally
            {
                DeleteDockSettingsKeys();
                SettingsModel.InstallAppsInProgramData = false;
            }
        }

        private static void DeleteDockSettingsKeys()
        {
            foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                var path = string.Join("\\", "Software", Ac.Dock.AppRemover.Model.RegistyConstants.Owner, Ac.Dock.AppRemover.Model.RegistyConstants.LauncherName, AppInstallConstants.CurrentRevitVersion);
                RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(path, true)?.DeleteSubKeyTree("Dock", false);
            }
        }
    }
}
