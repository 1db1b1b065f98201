using System;
using Autodesk.Revit.UI;
using Valdanix.DrareVan.Classes;
using Valdanix.DrareVan.UI;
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
    }
}
