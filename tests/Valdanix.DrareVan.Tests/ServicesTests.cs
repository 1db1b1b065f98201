using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Utils;
using Autodesk.Revit.UI;
using Prism.Events;
using Valdanix.AppApi.Controllers.Interfaces;
using Valdanix.AppApi.Models.Menu;
using Valdanix.DrareVan.Data.Repositories;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Installation;
using Valdanix.DrareVan.Services.WebServices;
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Models;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    [Collection(WebStandIn.Collection)]
    public class ServicesTests
    {
        #region J8 download, install, read

        [Fact]
        public async Task DownloadsWithProgressThenInstallsRegistersAndReadsTheTool()
        {
            using (var web = new WebStandIn())
            {
                var app = NewApp(web, "tool.zip");
                web.Write("files/tool.zip", ToolZip(app.Guid));
                var product = new ProductModel { Name = app.Name, Features = new List<AppModel> { app } };
                var events = new EventAggregator();
                var progress = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                events.GetEvent<DownloadProgressChangedEvent>().Subscribe(a => progress.TrySetResult(a.AppName == app.Name));
                try
                {
                    var downloaded = await new AppDownloader(events).DownloadSingleProduct(product, true);

                    Assert.Equal(app, downloaded.Single());
                    Assert.True(await Task.WhenAny(progress.Task, Task.Delay(10000)) == progress.Task && progress.Task.Result);
                    var installed = new AppInstaller(events, new RegistryController()).InstallProduct(product).Single();
                    Assert.Equal("24.3.1.0", installed.Version);
                    Assert.Equal("TOOL", installed.AppShortName);
                    Assert.Equal("ToolMenu", installed.ClassName);
                    Assert.Equal(Path.Combine(InstallFolder(app), "Tool.dll"), installed.AssemblyLocation);
                    Assert.True(File.Exists(installed.AssemblyLocation));
                    var registered = new InstalledAppRepository(events).GetInstalledAppByAppGuid(app.Guid);
                    Assert.Equal(installed.AssemblyLocation, registered.AssemblyLocation);
                    Assert.Equal("ToolMenu", registered.ClassName);
                }
                finally
                {
                    Cleanup(app);
                }
            }
        }

        [Fact]
        public async Task CancelStopsTheDownloadWithoutRetrying()
        {
            using (var web = new WebStandIn())
            {
                var app = NewApp(web, "big.zip");
                web.Write("files/big.zip", new byte[32 * 1024 * 1024]);
                var events = new EventAggregator();
                var errors = new List<string>();
                events.GetEvent<ErrorOccuredEvent>().Subscribe(e => errors.Add(e.Message));
                var cancelled = false;
                events.GetEvent<DownloadProgressChangedEvent>().Subscribe(a =>
                {
                    if (!cancelled)
                        events.GetEvent<CancelDownloadEvent>().Publish();
                    cancelled = true;
                });

                var downloaded = await new AppDownloader(events).DownloadSingleProduct(new ProductModel { Name = app.Name, Features = new List<AppModel> { app } }, true);

                Assert.Empty(downloaded);
                Assert.Single(errors);
            }
        }

        [Fact]
        public void ReadsAToolOfItsOwnAddinManifestByWritingItsPackage()
        {
            var app = new AppModel { Guid = Guid.NewGuid().ToString(), Name = "Generic", AppShortName = "GEN", Version = "1.2.3.0", RevitVersion = "2024" };
            var folder = Path.Combine(Path.GetTempPath(), "h5-" + app.Guid);
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            File.WriteAllText(Path.Combine(folder, "Generic.addin"), @"<RevitAddIns><AddIn Type=""Application""><Assembly>bin/Generic.dll</Assembly><FullClassName>Generic.App</FullClassName></AddIn></RevitAddIns>");
            File.WriteAllBytes(Path.Combine(folder, "bin", "Generic.dll"), new byte[1]);
            app.InstallPathFinal = folder;
            try
            {
                var read = new ReadAppFromDtx(new EventAggregator()).ReadApp(app, Path.Combine(folder, "bin", "Generic.dll"));

                Assert.Equal("24.2.3.0", read.Version);
                Assert.Equal("GEN", read.AppShortName);
                Assert.Equal(Path.Combine(folder, "bin"), read.AppConfigLocation);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ReadsMenuSettingsAndRibbonTabOfAToolWhoseAppIdHasTheReleaseMarker()
        {
            var guid = Guid.NewGuid().ToString();
            var folder = Path.Combine(Path.GetTempPath(), "rl-" + guid);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "AppId.txt"), guid + "//PS_RL");
            File.WriteAllText(Path.Combine(folder, "Package.dtx"), $@"<Package><Components><Component><Definition Id=""{guid}"" Name=""Tool"" VersionMajor=""24"" />
<Parameters><Parameter Name=""RibbonTabName"" Value=""Tool Tab"" /></Parameters></Component></Components></Package>");
            File.WriteAllText(Path.Combine(folder, "Tool.dll"), "MZ");
            try
            {
                var reader = new ReadAppFromDtx(new EventAggregator());

                Assert.Equal(new[] { guid, "", "Tool Tab" }, reader.ReadAppsMenuSettings(Path.Combine(folder, "Tool.dll")));
                Assert.Equal("Tool Tab", reader.ReadRibbonTabName(Path.Combine(folder, "Tool.dll")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        #endregion

        #region J13 dockable menu

        [Fact]
        public void LoadsTheToolsDockableMenuFromItsAssembly()
        {
            var app = new AppModel { Assembly = typeof(ToolMenu).Assembly, ClassName = typeof(ToolMenu).FullName };

            var menu = new DockableMenuLoader(new EventAggregator(), new UIControlledApplication().UIApplication).LoadMenus(app);

            var item = menu.MenuGroups.Single().MenuItems.Single();
            Assert.Equal("Tools", menu.MenuGroups[0].Definition.Text);
            Assert.Equal("Run", item.Text);
            Assert.False(item.Enabled);
            Assert.Same(menu, app.Menu);
        }

        public class ToolMenu : IDocableMenuCreator
        {
            public DocableMenu CreateDocableAplicationMenus(UIApplication uiApp)
            {
                var group = new DocableMenuGroup { Definition = { Name = "tools", Text = "Tools" } };
                group.MenuItems.Add(new DockableMenuItem { Name = "run", Text = "Run", ClassName = "Tool.Run", Enabled = false });
                return new DocableMenu { MenuGroups = { group } };
            }
        }

        #endregion

        #region J5, J17, J22 web services

        [Fact]
        public void ConnectionIsAvailableOnlyWhenTheStoreAnswers()
        {
            using (var web = new WebStandIn())
            {
                InternetConnectionService.WasChecked = false;
                Assert.False(InternetConnectionService.ServerConnectionAvailable());

                web.Write("appstore.json", "{}");
                InternetConnectionService.WasChecked = false;
                Assert.True(InternetConnectionService.ServerConnectionAvailable());
            }
        }

        [Fact]
        public async Task ReadsTheProductGuidMap()
        {
            using (var web = new WebStandIn())
            {
                web.Write("guidmap.json", @"[{""Guid"":""g-1"",""AppShortName"":""AB""}]");

                await new LicenseMaintenanceDatesWebRequestService().CreateGuidMapModelsAsync();

                Assert.Equal("g-1", RepositoryOptionProvider.ProductGuidMapList.Single().Guid);
            }
        }

        [Fact]
        public void GetsMaintenanceDatesOfTheCodesAsked()
        {
            using (var web = new WebStandIn())
            {
                web.Write("maintenance/K1.json", @"{""code"":""K1"",""end_date"":""2027-01-31""}");
                web.Write("maintenance/K2.json", @"{""code"":""K2"",""end_date"":""2027-02-28""}");
                web.Write("maintenance/K3.json", @"{""code"":""K3"",""end_date"":""2027-03-31""}");

                var dates = new LicenseMaintenanceDatesWebRequestService().GetMaintenanceDates(new List<string> { "K1", "K3" });

                Assert.Equal(new[] { "K1:2027-01-31", "K3:2027-03-31" }, dates.Select(d => d.Code + ":" + d.ValidUntil).OrderBy(s => s));
                Assert.Same(dates, RepositoryOptionProvider.MaintenanceDates);
            }
        }

        #endregion

        #region Helpers

        private static AppModel NewApp(WebStandIn web, string file)
        {
            var guid = Guid.NewGuid().ToString();
            return new AppModel { Guid = guid, Name = "Tool " + guid, AppShortName = "TOOL", InstallerUrl = web.FileUrl(file) };
        }

        private static byte[] ToolZip(string guid)
        {
            var package = $@"<Package><Components><Component VersionMinor=""3"" VersionBuild=""1"">
<Definition Id=""{guid}"" Name=""Tool"" VersionMajor=""24"" />
<Parameters><Parameter Name=""AppShortName"" Value=""TOOL"" /><Parameter Name=""DocableMenuClass"" Value=""ToolMenu"" /></Parameters>
</Component></Components></Package>";
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var file in new[] { ("AppId.txt", guid), ("Package.dtx", package), ("Tool.dll", "MZ") })
                        using (var writer = new StreamWriter(zip.CreateEntry(file.Item1).Open()))
                            writer.Write(file.Item2);
                }
                return stream.ToArray();
            }
        }

        private static string InstallFolder(AppModel app)
        {
            return Path.Combine(AppInstallConstants.GetRootFolderForInstall(false, Environment.SpecialFolderOption.None), AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion, app.Name);
        }

        private static void Cleanup(AppModel app)
        {
            string error = "";
            RegistryUtils.GetAppsRegistryKey(SettingsModel.GetRegistryHive(), RegistyConstants.CurrentRevitVersion, true, ref error).DeleteSubKeyTree(app.Guid, false);
            if (Directory.Exists(InstallFolder(app)))
                Directory.Delete(InstallFolder(app), true);
        }

        #endregion
    }
}
