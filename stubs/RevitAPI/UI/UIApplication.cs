// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// The running Revit as handed to Idling handlers, external events and commands.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        private readonly UIControlledApplication _host;
        private readonly List<string> _loadedAddIns = new List<string>();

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
            _loadedAddIns.Add(addinFilePath);
            _host.LoadAddInManifest(addinFilePath);
        }

        /// <summary>Host side: the manifests loaded with LoadAddIn.</summary>
        public IList<string> LoadedAddIns => _loadedAddIns.AsReadOnly();
    }

    public class UIDocument
    {
        public UIDocument(Document document, View activeView)
        {
            Document = document;
            ActiveView = activeView;
        }

        public Document Document { get; }

        public View ActiveView { get; }
    }
}
