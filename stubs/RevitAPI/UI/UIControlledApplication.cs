// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// What Revit hands an add-in at start. Besides the members the Dock's code calls, it has a small
// "host side" (marked so below) with which a run or a test plays Revit: load an .addin manifest,
// tick Idling, open and close a document, press a ribbon button, shut down; and it keeps what the
// add-ins registered (dockable panes, ribbon tabs, panels, buttons) so that a run can see it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;

namespace Autodesk.Revit.UI
{
    public class UIControlledApplication
    {
        private readonly List<DockablePane> _dockablePanes = new List<DockablePane>();
        private readonly List<RibbonPanel> _ribbonPanels = new List<RibbonPanel>();
        private readonly List<IExternalApplication> _externalApplications = new List<IExternalApplication>();

        /// <summary>Host side: starts a Revit session; the latest one is the one ExternalEvent.Raise hands to its handler.</summary>
        public UIControlledApplication()
        {
            ControlledApplication = new ControlledApplication();
            UIApplication = new UIApplication(this);
            Current = this;
        }

        internal static UIControlledApplication Current { get; private set; }

        // Revit's registry of dockable panes is process-wide
        internal static readonly HashSet<DockablePaneId> RegisteredPaneIds = new HashSet<DockablePaneId>();

        #region API the add-ins call
        public event EventHandler<IdlingEventArgs> Idling;

        public ControlledApplication ControlledApplication { get; }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (FindDockablePane(id) != null)
                throw new ArgumentException("A dockable pane with this id is already registered.", nameof(id));
            var pane = new DockablePane(id, title);
            provider?.SetupDockablePane(pane.ProviderData);
            if (!pane.ProviderData.VisibleByDefault)
                pane.Hide();
            _dockablePanes.Add(pane);
            lock (RegisteredPaneIds)
                RegisteredPaneIds.Add(id);
        }

        public void CreateRibbonTab(string tabName)
        {
            if (FindTab(tabName) != null)
                throw new ArgumentException("A tab with this name already exists.", nameof(tabName));
            ComponentManager.Ribbon.Tabs.Add(new RibbonTab { Id = tabName, Name = tabName, Title = tabName });
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var tab = FindTab(tabName) ?? throw new ArgumentException("No tab with this name exists.", nameof(tabName));
            if (tab.Panels.Any(p => p.Source.Title == panelName))
                throw new ArgumentException("A panel with this name already exists on the tab.", nameof(panelName));

            var adPanel = new Autodesk.Windows.RibbonPanel
            {
                Source = new RibbonPanelSource { Id = "CustomCtrl_%" + tabName + "%" + panelName, Name = panelName, Title = panelName }
            };
            tab.Panels.Add(adPanel);
            var panel = new RibbonPanel(adPanel);
            _ribbonPanels.Add(panel);
            return panel;
        }
        #endregion

        #region Host side
        /// <summary>Host side: the UIApplication handed to Idling, external events and commands.</summary>
        public UIApplication UIApplication { get; }

        /// <summary>Host side: the dockable panes registered so far.</summary>
        public IList<DockablePane> DockablePanes => _dockablePanes.AsReadOnly();

        /// <summary>Host side: the ribbon panels created so far (their tabs are in ComponentManager.Ribbon.Tabs).</summary>
        public IList<RibbonPanel> RibbonPanels => _ribbonPanels.AsReadOnly();

        internal DockablePane FindDockablePane(DockablePaneId id)
        {
            return _dockablePanes.FirstOrDefault(p => p.Id.Equals(id));
        }

        private static RibbonTab FindTab(string tabName)
        {
            return ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Id == tabName);
        }

        /// <summary>Host side: one idle tick of Revit's loop; the sender is the UIApplication, as in Revit.</summary>
        public void RaiseIdling()
        {
            Idling?.Invoke(UIApplication, new IdlingEventArgs());
        }

        /// <summary>Host side: opens a document, makes it the active one and raises DocumentOpened.</summary>
        public Document OpenDocument(string pathName, string activeViewName = "{3D}")
        {
            var document = new Document(pathName);
            UIApplication.ActiveUIDocument = new UIDocument(new View(activeViewName));
            ControlledApplication.RaiseDocumentOpened(document);
            return document;
        }

        /// <summary>Host side: closes the active document and raises DocumentClosed.</summary>
        public void CloseDocument()
        {
            UIApplication.ActiveUIDocument = null;
            ControlledApplication.RaiseDocumentClosed();
        }

        /// <summary>
        /// Host side: reads an .addin manifest as Revit does at start; each AddIn of Type "Application"
        /// has its assembly loaded, its class created and OnStartup called. Returns what OnStartup returned.
        /// </summary>
        public IList<Result> LoadAddInManifest(string manifestPath)
        {
            var results = new List<Result>();
            var folder = Path.GetDirectoryName(Path.GetFullPath(manifestPath));
            foreach (var addIn in XDocument.Load(manifestPath).Root.Elements("AddIn")
                .Where(a => (string)a.Attribute("Type") == "Application"))
            {
                var assemblyPath = Path.Combine(folder, ((string)addIn.Element("Assembly")).Trim());
                var type = Assembly.LoadFrom(assemblyPath).GetType(((string)addIn.Element("FullClassName")).Trim(), true);
                var application = (IExternalApplication)Activator.CreateInstance(type);
                _externalApplications.Add(application);
                results.Add(application.OnStartup(this));
            }
            return results;
        }

        /// <summary>Host side: the user presses a push button; Revit creates its command and runs Execute.</summary>
        public Result Press(PushButton button, ref string message)
        {
            return RunCommand(button.AssemblyName, button.ClassName, ref message);
        }

        /// <summary>Host side: runs an external command given by its assembly path and class name, as a button would.</summary>
        public Result RunCommand(string assemblyPath, string className, ref string message)
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.Location == assemblyPath)
                ?? Assembly.LoadFrom(assemblyPath);
            var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(className, true));
            return command.Execute(new ExternalCommandData { Application = UIApplication }, ref message, new ElementSet());
        }

        /// <summary>Host side: Revit closes; each external application gets OnShutdown.</summary>
        public IList<Result> Shutdown()
        {
            return _externalApplications.Select(a => a.OnShutdown(this)).ToList();
        }
        #endregion
    }
}
