/*
 * Ribbon command that shows or hides the dock pane through one DockablePaneToggleButton. The
 * button sits in static fields that the application startup fills, together with the pane's ids.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Valdanix.DrareVan.Classes;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.UI;
using Valdanix.DrareVan.UI.ViewModels;


namespace Valdanix.DrareVan.Commands
{
    [Transaction(TransactionMode.Manual)]
    public class cDockVisibilityToggle : IExternalCommand
    {
        public static DockablePaneToggleButton DockToggleButton;
        public static Guid DockPaneId;
        public static DockablePaneId DockDockablePaneId;

        // the Execute methods will be called when the buttons will be pressed
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // The check runs before Toggle, while the state still reads Hidden, so the updates
                // view is requested only when the pane is about to open.
                if (message == "PreloadUpdates" && DockToggleButton.ToggleState == ToggleStatus.Hidden)
                {
                    DockToggleButton.EventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs()
                    {
                        ViewModelType = typeof(UpdatesViewModel)
                    });
                }

                // The button state flips first; the pane then flips from its own current
                // visibility.
                DockToggleButton.Toggle();
                DockToggleButton.ToggleDockVisibility();
            }
            catch (Exception ex)
            {
                // Any failure, including unset static fields, is logged, and the command still
                // returns Succeeded.
                LoggerInternal.WriteLine("ErrId:1ba23a7a9045430e93223aa72774e9ef" +
                   "\nUnexpected error occurred" , ex);
            }
            return Result.Succeeded;
        }
    }
}
