using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ac.Licensing.Models;
using System.IO;
using System.Linq;
using System.Threading;
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Utils;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using Microsoft.Win32;
using Prism.Events;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Data.Repositories;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Repositories.Serialization;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.DrareVan.Services.WebServices;
using Valdanix.DrareVan.UI.Controllers;
using Valdanix.DrareVan.UI.Services;
using Valdanix.DrareVan.UI.ViewModels;
using Valdanix.DrareVan.UI.ViewModels.Notification;
using Valdanix.DrareVan.Themes;
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Controllers;
using Valdanix.MsiAppInstaller.Models;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    /// <summary>Jobs of the Dock's view models and controllers (011) whose paths use no WPF type.</summary>
    [Collection(WebStandIn.Collection)]
    public class UiTests
    {
        [Fact]
        public void ToolCommandQueuedForTheExternalEventRunsAtRevitsNextIdling()
        {
            var revit = new UIControlledApplication();
            var controller = new RevitEventsController(revit);
            controller.RegisterEvents(revit);
            UIApplication ranWith = null;

            controller.ExecuteWithExternalEvent(() => ranWith = controller.UiApp);
            Assert.Null(ranWith);

            revit.RaiseIdling();
            Assert.Same(revit.UIApplication, ranWith);
        }

        [Fact]
        public void TogglingAShownToolbarHidesItsPanelsAndTheEmptyTab()
        {
            var revit = new UIControlledApplication();
            var tabName = "UiTests " + Guid.NewGuid();
            revit.CreateRibbonTab(tabName);
            revit.CreateRibbonPanel(tabName, "Ui Tool");
            var app = new AppModel { Guid = Guid.NewGuid().ToString(), Name = "Ui Tool", RevitToolbarTabName = tabName, RevitToolbarPanelName = "Ui Tool", CreateRevitToolbar = true };
            try
            {
                new RevitToolbarController(new RevitEventsController(revit), new RegistryController(), new EventAggregator()).CreateOrHideToolbar(app);

                var tab = ComponentManager.Ribbon.Tabs.Single(t => t.Id == tabName);
                Assert.False(tab.Panels.Single().IsVisible);
                Assert.False(tab.IsVisible);
                Assert.False(app.CreateRevitToolbar);
            }
            finally
            {
                string error = "";
                RegistryUtils.GetAppsRegistryKey(SettingsModel.GetRegistryHive(), RegistyConstants.CurrentRevitVersion, true, ref error).DeleteSubKeyTree(app.Guid, false);
            }
        }

        [Fact]
        public void NewsBadgeShowsUnseenNewsUntilTheFeedIsOpened()
        {
            using (var web = new WebStandIn())
            {
                web.Write("appstore.json", "{}");
                InternetConnectionService.WasChecked = false;
                web.Write("newsfeed.json", "[{\"id\":\"1\",\"title\":\"Old\"},{\"id\":\"2\",\"title\":\"New\"}]");
                var file = Path.Combine(web.DataFolder, "newsids.xml");
                var seenIds = new XmlFileRepository<NewsFeedIdProvider>(file, new XmlFullReader<NewsFeedIdProvider>(file), new DefaultNewsfeedIdsProvider());
                seenIds.Save(new NewsFeedIdProvider { NewsfeedIds = { "1" } });

                var badge = new NewsFeedViewModel(new EventAggregator(), seenIds);
                badge.CheckIfNewsAvailable();
                Assert.True(badge.NewsAvailable);

                badge.SaveNewsFeedList();
                var afterOpening = new NewsFeedViewModel(new EventAggregator(), seenIds);
                afterOpening.CheckIfNewsAvailable();
                Assert.False(afterOpening.NewsAvailable);
            }
        }

        [Fact]
        public void TrialNotificationClosedWithRemindLaterStaysHiddenForTheSession()
        {
            var validUntil = DateTime.Now.AddDays(2);
            var product = "Trial tool " + Guid.NewGuid();
            var notification = new TrialNotificationViewModel(new EventAggregator(), validUntil, product);
            Assert.True(notification.IsNotificationVisible);

            notification.Button2Command.Execute(null);

            Assert.False(notification.IsNotificationVisible);
            Assert.False(new TrialNotificationViewModel(new EventAggregator(), validUntil, product).IsNotificationVisible);
        }

        [Fact]
        public void SubscriptionEndingNotificationSaysWhetherMaintenanceOrSubscriptionEnds()
        {
            var maintenance = new SubscriptionEndingNotificationViewModel(new EventAggregator(), DateTime.Now.AddDays(30), AppActivationStatus.Maintenance, LicenseType.Standalone, "Tool");
            var subscription = new SubscriptionEndingNotificationViewModel(new EventAggregator(), DateTime.Now.AddDays(1), AppActivationStatus.ExpirationSoon, LicenseType.Standalone, "Tool");

            Assert.True(maintenance.IsNotificationVisible && subscription.IsNotificationVisible);
            Assert.Equal("Please note that maintenance of Tool is about to expire in 30 days. ", maintenance.Message);
            Assert.Equal("Expiring subscription", subscription.Title);
        }

        [Fact]
        public async Task DialogsHandTheUsersAnswerToTheWaitingCaller()
        {
            ModalContentUtilities.Init(new EventAggregator());
            var question = ModalContentUtilities.ShowYesNoMessage("Uninstall?");
            var answer = ModalContentUtilities.GetYesNoResult(question);
            Assert.False(answer.IsCompleted);
            question.YesNoCommand.Execute("True");
            Assert.True(await answer);
            Assert.False(question.IsVisible);

            var product = new ProductModel { Name = "Pack", InstallByDefault = { "b" }, Features = { new AppModel { Guid = "a", Name = "A" }, new AppModel { Guid = "b", Name = "B" } } };
            var featureList = ModalContentUtilities.ShowDownloadFeatureList(product);
            var chosen = ModalContentUtilities.GetInstallAppsListResult(featureList);
            featureList.DownloadFeatureActionCommand.Execute(DownloadFeatureAction.InstallSelected);
            Assert.Equal(new[] { "b" }, await chosen);
        }

        [Fact]
        public async Task SupportRequestFromTheHelpPageReachesTheSupportService()
        {
            using (var web = new WebStandIn())
            {
                var help = new HelpAndSupportViewModel(new EventAggregator(), new List<string> { "Ui Tool" }, new List<ILicenseItem>(), new EmailService())
                {
                    FirstName = "Ada", LastName = "Lovelace", Email = "ada-at-example", Company = "Engines", UserMessage = "The tool does not start", SelectedIssueType = "Usability", SelectedProblemApp = "Ui Tool"
                };
                web.Write("appstore.json", "{}"); // the store answers
                InternetConnectionService.WasChecked = false;
                Assert.False(help.SendHelpRequestCommand.CanExecute(null)); // the form says "Enter valid email"

                help.Email = "ada@example.com";
                Assert.True(help.SendHelpRequestCommand.CanExecute(null));
                help.SendHelpRequestCommand.Execute(null);
                for (int i = 0; i < 100 && help.CurrentViewTemplate != HelpSupportTemplate.HelpSupportRequestSent; i++)
                {
                    await Task.Delay(100);
                }

                Assert.Equal(HelpSupportTemplate.HelpSupportRequestSent, help.CurrentViewTemplate);
                var posted = Uri.UnescapeDataString(web.Posted("support").Single());
                Assert.StartsWith("Vendor=" + ThemeManager.GetVendorValue() + "&", posted);
                Assert.Contains("The tool does not start", posted);
                Assert.Contains("ada@example.com", posted);
            }
        }

        [Fact]
        public void DockSettingsChangedInTheDockAreWrittenToTheRegistry()
        {
            var events = new EventAggregator();
            Dock(events, new InstalledAppRepository(events), new RegistryController());
            try
            {
                SettingsModel.UseNetworkLicences = true;
                events.GetEvent<UpdateDockSettingsEvent>().Publish();

                SettingsModel.UseNetworkLicences = false;
                OptionsController.RetrieveOptionsFromRegister();
                Assert.True(SettingsModel.UseNetworkLicences);
            }
            finally
            {
                SettingsModel.UseNetworkLicences = false;
                var path = string.Join("\\", "Software", RegistyConstants.Owner, RegistyConstants.LauncherName, AppInstallConstants.CurrentRevitVersion);
                Registry.CurrentUser.OpenSubKey(path, true)?.DeleteSubKeyTree("Dock", false);
            }
        }

        [Fact]
        public async Task DockUpdateIsFoundThenDownloadedWithProgressAndItsInstallerRun()
        {
            using (var web = new WebStandIn())
            {
                InternetConnectionService.WasChecked = false;
                var events = new EventAggregator();
                web.Write("appstore.json", StoreWithDock(AssemblyAttributeUtils.AssemblyVersion));
                Assert.False(new DockUpdateController(events).IsUpdateCritical); // the critical version is the one installed: nothing is blocked

                web.Write("appstore.json", StoreWithDock("99.0.0.0"));
                var dock = new DockUpdateController(events);
                Assert.True(dock.DockUpdateAvailable && dock.IsUpdateCritical);

                var progress = new List<int>();
                events.GetEvent<DownloadProgressChangedEvent>().Subscribe(p => progress.Add(p.Value));
                web.Write("files/DockSetup.msi", new byte[256 * 1024]);
                var installer = await dock.DownloadDockUpdate(web.FileUrl("DockSetup.msi"));
                try
                {
                    Assert.Equal(256 * 1024, new FileInfo(installer).Length);
                    Assert.NotEmpty(progress);
                    Assert.Equal(0, dock.InstallDockUpdate(installer));
                }
                finally
                {
                    File.Delete(installer);
                }
            }
        }

        [Fact]
        public void UninstalledProductIsMarkedThenRemovedAtTheNextStart()
        {
            var events = new EventAggregator();
            var registry = new RegistryController();
            var app = StyleAndDataTests.Registered("Removed", "1.0");
            var folder = Path.Combine(AppInstallConstants.GetRootFolderForInstall(false, Environment.SpecialFolderOption.Create), AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion, app.Name);
            Directory.CreateDirectory(folder);
            var installed = new InstalledAppRepository(events);
            var dock = Dock(events, installed, registry);
            var previousContext = SynchronizationContext.Current;
            var context = new InlineContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                events.GetEvent<UninstallProductEvent>().Publish(new UninstallProductEventArgs { Product = new ProductModel { Name = app.Name, Features = { installed.GetInstalledAppByAppGuid(app.Guid) } } });
                dock.ModalContentModel.YesNoCommand.Execute("True");
                Assert.IsType<FileNotFoundException>(context.Errors.Single()); // the product list after the uninstall is WPF: the run stops there

                Dock(events, installed, registry); // the next start
                installed.Reload();
                Assert.Null(installed.GetInstalledAppByAppGuid(app.Guid));
                Assert.False(Directory.Exists(folder));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
                StyleAndDataTests.Unregister(app);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        private static MainViewModel Dock(EventAggregator events, InstalledAppRepository installed, RegistryController registry)
        {
            var revitEvents = new RevitEventsController(new UIControlledApplication());
            return new MainViewModel(events, DockLoadingSettings.ConstructRepository(), revitEvents, RecentlyUsedAppsOrderProvider.ConstructRepository(),
                installed, NewsFeedIdProvider.ConstructRepository(), registry, new RevitToolbarController(revitEvents, registry, events));
        }

        /// <summary>Runs what the Dock posts back at once, on the caller's thread, and keeps the errors of what cannot run here.</summary>
        private sealed class InlineContext : SynchronizationContext
        {
            public List<Exception> Errors { get; } = new List<Exception>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    Errors.Add(ex);
                }
            }
        }

        private static string StoreWithDock(string version)
        {
            return "{\"Dock\":{\"Version\":\"" + version + "\",\"IsCriticalUpdate\":\"true\"}}";
        }
    }
}
