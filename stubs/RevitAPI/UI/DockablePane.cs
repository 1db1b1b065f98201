// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// A dockable pane: its id, its shown/hidden state, and the content its provider handed over.
using System;
using System.Windows;

namespace Autodesk.Revit.UI
{
    public class DockablePaneId
    {
        public DockablePaneId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public override bool Equals(object obj) => obj is DockablePaneId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();
    }

    public class DockablePaneProviderData
    {
        // kept as object so that the class loads where WPF is absent (Mono)
        private object _frameworkElement;

        /// <summary>The pane's content.</summary>
        public FrameworkElement FrameworkElement
        {
            get { return (FrameworkElement)_frameworkElement; }
            set { _frameworkElement = value; }
        }

        /// <summary>Whether the pane is shown when it is first registered.</summary>
        public bool VisibleByDefault { get; set; } = true;
    }

    public class DockablePane
    {
        private bool _isShown = true;

        internal DockablePane(DockablePaneId id, string title)
        {
            Id = id;
            Title = title;
        }

        public DockablePaneId Id { get; }

        /// <summary>Host side: the title the pane was registered with.</summary>
        public string Title { get; }

        /// <summary>Host side: what the provider set up when it was registered.</summary>
        public DockablePaneProviderData ProviderData { get; } = new DockablePaneProviderData();

        public bool IsShown()
        {
            return _isShown;
        }

        public void Show()
        {
            _isShown = true;
        }

        public void Hide()
        {
            _isShown = false;
        }

        public static bool PaneIsRegistered(DockablePaneId id)
        {
            lock (UIControlledApplication.RegisteredPaneIds)
                return UIControlledApplication.RegisteredPaneIds.Contains(id);
        }
    }
}
