using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.CSharp;
using Valdanix.DrareVan.Classes;
using Valdanix.DrareVan.Commands;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Themes;
using Valdanix.DrareVan.UI;
using Valdanix.DrareVan.UI.AppExternalBehaviour;
using Valdanix.DrareVan.UI.Views;
using Valdanix.MsiAppInstaller.Controllers;
using Valdanix.MsiAppInstaller.Models;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    /// <summary>
    /// The add-in (012) in the Revit stand-in: start and stop, the Hide/Show Dock toggle, the About box,
    /// installed tools' OnStartup/OnShutdown.
    /// </summary>
    [Collection(WebStandIn.Collection)]
    public class AddInTests
    {
        #region J2 the toggle follows the pane

        [Fact]
        public void ToggleFollowsThePaneOnIdlingAndTogglesIt()
        {
            var revit = new UIControlledApplication();
            var paneId = new DockablePaneId(Guid.NewGuid());
            revit.RegisterDockablePane(paneId, "Dock", null);
            var tab = "Tab " + paneId.Guid;
            revit.CreateRibbonTab(tab);
            var button = (RibbonButton)revit.CreateRibbonPanel(tab, "Dock").AddItem(new PushButtonData("toggle", "Hide Dock", "Dock.dll", "Toggle"));
            var toggle = new DockablePaneToggleButton(paneId, button, null, "Hide Dock", null, "Show Dock", ToggleStatus.Show);
            toggle.RegisterEvents(revit);
            var pane = revit.UIApplication.GetDockablePane(paneId);

            pane.Hide();
            revit.RaiseIdling();
            Assert.Equal(ToggleStatus.Show, toggle.ToggleState); // no document open: Revit's pane state is not read

            revit.OpenDocument("Project.rvt");
            revit.RaiseIdling();
            Assert.Equal(ToggleStatus.Hidden, toggle.ToggleState);

            toggle.ToggleDockVisibility();
            Assert.True(pane.IsShown());
            revit.RaiseIdling();
            Assert.Equal(ToggleStatus.Show, toggle.ToggleState);
        }

        #endregion

        #region J1 start and stop

        [Fact]
        public void StartsUpToTheDockPaneAndStopsSavingTheDockSettings()
        {
            using (new WebStandIn())
            {
                var startupSettings = DockStartupSettings.ConstructRepository();
                var loadingSettings = DockLoadingSettings.ConstructRepository();
                startupSettings.Save(new DockStartupSettings { ShowDockOnStartup = true });
                loadingSettings.Save(new DockLoadingSettings { DockOpenFirstTime = true });
                var revit = new UIControlledApplication();
                var start = new Start();
                OptionsController.SetValrizoToolsUpdateValue(true); // a Holixa registration asked: with no catalogue it waits

                Assert.Equal(Result.Succeeded, start.OnStartup(revit));
                OptionsController.RetrieveOptionsFromRegister();
                Assert.True(SettingsModel.UpdateRegistryEntryForValrizoTools);
                OptionsController.SetValrizoToolsUpdateValue(SettingsModel.UpdateRegistryEntryForValrizoTools = false);
                Assert.Equal(ThemeManager.GetVendorValue(), AppDomain.CurrentDomain.GetData("DockVendor"));
                Assert.Equal(new Guid("{368ED4C7-2B65-4BE0-9025-B9E37DA93C1C}"), cDockVisibilityToggle.DockDockablePaneId.Guid);

                // the toggle is built after the WPF pane, which cannot be built here: as the user left it, hidden
                cDockVisibilityToggle.DockToggleButton = new DockablePaneToggleButton(cDockVisibilityToggle.DockDockablePaneId,
                    null, null, "Hide Dock", null, "Show Dock", ToggleStatus.Hidden);
                Assert.Equal(Result.Succeeded, start.OnShutdown(revit));
                Assert.False(startupSettings.Load().ShowDockOnStartup);
                Assert.False(loadingSettings.Load().DockOpenFirstTime);
            }
        }

        #endregion

        #region J3 About box

        [Fact]
        public void AboutCommandOpensTheAboutBox()
        {
            string message = string.Empty;

            Assert.Equal(Result.Succeeded, new cAbout().Execute(null, ref message, new ElementSet()));

            var about = System.Windows.Forms.Application.OpenForms.OfType<FormAboutBox>().Single();
            Assert.True(about.Visible);
            about.Close();
        }

        #endregion

        #region J13 installed tools' OnStartup/OnShutdown

        [Fact]
        public void InstalledToolIsStartedAndStopped()
        {
            var revit = new UIControlledApplication();
            var tool = Tool("started", "stopped");

            new Start().TryToCallOnStartupForLoadedApp(tool, revit, null);
            new AppStartupShutdownBehaviour(tool.Assembly).TryCallOnShutdown(revit);

            Assert.Contains(Autodesk.Windows.ComponentManager.Ribbon.Tabs, t => t.Id == "started " + tool.Name);
            Assert.Contains(Autodesk.Windows.ComponentManager.Ribbon.Tabs, t => t.Id == "stopped " + tool.Name);
        }

        [Fact]
        public void ToolMarkedForUninstallIsNotStartedAndAFailingToolDoesNotStopTheStart()
        {
            var revit = new UIControlledApplication();
            var marked = Tool("started", "stopped");
            marked.Uninstall = true;
            var failing = Tool("throw", "throw");

            new Start().TryToCallOnStartupForLoadedApp(marked, revit, null);
            new Start().TryToCallOnStartupForLoadedApp(failing, revit, null);

            Assert.Null(marked.Assembly);
            Assert.DoesNotContain(Autodesk.Windows.ComponentManager.Ribbon.Tabs, t => t.Id == "started " + marked.Name);
            Assert.NotNull(failing.Assembly);
        }

        /// <summary>
        /// Builds a small tool assembly whose DockStartupShutDown.OnStartup/OnShutdown create a ribbon tab
        /// named "&lt;startTab&gt; &lt;tool name&gt;" / "&lt;stopTab&gt; &lt;tool name&gt;", or throw when the name is "throw".
        /// </summary>
        private static AppModel Tool(string startTab, string stopTab)
        {
            var name = "Tool" + Guid.NewGuid().ToString("N");
            var path = Path.Combine(Path.GetTempPath(), name + ".dll");
            string Body(string tab) => tab == "throw"
                ? "throw new System.InvalidOperationException(\"tool failed\");"
                : $"app.CreateRibbonTab(\"{tab} {name}\");";
            var source = "public static class DockStartupShutDown {"
                + " public static void OnStartup(Autodesk.Revit.UI.UIControlledApplication app) { " + Body(startTab) + " }"
                + " public static void OnShutdown(Autodesk.Revit.UI.UIControlledApplication app) { " + Body(stopTab) + " } }";
            var parameters = new CompilerParameters(new[] { typeof(UIControlledApplication).Assembly.Location }, path);
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            return new AppModel { Name = name, AssemblyName = name + ".dll", AssemblyLocation = path };
        }

        #endregion
    }
}
