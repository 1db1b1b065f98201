using System;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Sp.Agent.Activation;
using Valdanix.DockLicensing;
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
        public void ActivationIsRefusedAndTheStoreReportsNoLicence()
        {
            const string key = "AB3DE-12345-FGH8J-67890-KLMN0";
            Assert.True(SpAgentDecorator.IsWellFormedKey(key));
            Assert.False(SpAgentDecorator.IsWellFormedKey("AB3DE-12345-FGH8J-67890-KLMN"));
            Assert.False(SpAgentDecorator.IsWellFormedKey("AB3DE_12345_FGH8J_67890_KLMN0"));

            Assert.ThrowsAny<ActivationException>(() => SpAgentDecorator.ActivateLicense(key).GetAwaiter().GetResult());

            Assert.Empty(SpAgentDecorator.GetValidLicenses());
            Assert.Empty(SpAgentDecorator.GetAllLicenses());
            Assert.Empty(SpAgentDecorator.GetDueForRenewalLicenses());
            Assert.Equal(0, SpAgentDecorator.GetLicenseCount());
        }

        [Fact]
        public void DistributorUrlIsKeptInItsConfigFileAndTheDistributorRefuses()
        {
            var path = Path.Combine(Path.GetTempPath(), "h1-" + Guid.NewGuid().ToString("N"), "Sp.Agent.Distributor.dll.config");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            SpDistributorConfiguration.Create("").Save(path);

            var config = SpDistributorConfiguration.GetConfig(path);
            config.UpdateServerUri("http://127.0.0.1:8731");
            config.Save(path);

            Assert.Equal("http://127.0.0.1:8731", SpDistributorConfiguration.GetConfig(path).GetServerUri());
            Assert.Contains("key=\"Sp.Agent.Distributor.BaseUri\"", File.ReadAllText(path));
            Assert.False(SpDistributorDecorator.CanConnect(new Uri("http://127.0.0.1:8731")));
            Assert.Throws<DockLicensingException>(() => SpDistributorDecorator.ReleaseLeases());
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void OptionsWrittenToTheRegistryAreReadBackAndTheMachineWideInstallChoiceWins()
        {
            try
            {
                DeleteDockSettingsKeys();
                SettingsModel.InstallAppsInProgramData = false;
                SettingsModel.RunDockOnRevitStartup = false;
                SettingsModel.UseNetworkLicences = true;
                SettingsModel.StoreTabVisible = false;
                SettingsModel.UpdateActionSetting = UpdateAction.Auto;
                OptionsController.WriteOptionsToRegister();

                SettingsModel.RunDockOnRevitStartup = true;
                SettingsModel.UseNetworkLicences = false;
                SettingsModel.StoreTabVisible = true;
                SettingsModel.UpdateActionSetting = UpdateAction.Allow;
                OptionsController.RetrieveOptionsFromRegister();

                Assert.False(SettingsModel.RunDockOnRevitStartup);
                Assert.True(SettingsModel.UseNetworkLicences);
                Assert.False(SettingsModel.StoreTabVisible);
                Assert.Equal(UpdateAction.Auto, SettingsModel.UpdateActionSetting);
                Assert.False(SettingsModel.InstallAppsInProgramData);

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
                SettingsModel.RunDockOnRevitStartup = true;
                SettingsModel.UseNetworkLicences = false;
                SettingsModel.StoreTabVisible = true;
                SettingsModel.UpdateActionSetting = UpdateAction.Allow;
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
