// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// The running Revit as handed to Idling handlers, external events and commands.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        private readonly UIControlledApplication _host;

        internal UIApplication(UIControlledApplication host)
        {
            _host = host;
        }

        /// <summary>The active document; null while no document is open.</summary>
        public UIDocument ActiveUIDocument { get; internal set; }

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            return _host.FindDockablePane(id)
                ?? throw new InvalidOperationException("The dockable pane is not registered.");
        }

        /// <summary>Loads an .addin manifest into the running session, as Revit does.</summary>
        public void LoadAddIn(string addinFilePath)
        {
            _host.LoadAddInManifest(addinFilePath);
        }
    }

    public class UIDocument
    {
        public UIDocument(View activeView)
        {
            ActiveView = activeView;
        }

        public View ActiveView { get; }
    }
}
