// Stand-in of Autodesk Revit's AdWindows (Autodesk.Windows) ribbon tree: not the real library.
// Tabs, panels and items as plain objects that keep what was put in them; only the members the
// Dock's code calls.
using System.Collections.ObjectModel;

namespace Autodesk.Windows
{
    /// <summary>The ribbon: its tabs and the active tab.</summary>
    public class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();

        public RibbonTab ActiveTab { get; set; }

        public void Focus()
        {
            // the stand-in draws no ribbon: nothing to focus
        }
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public bool IsVisible { get; set; } = true;
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public bool IsVisible { get; set; } = true;
        public RibbonPanelSource Source { get; set; } = new RibbonPanelSource();
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonItemCollection : Collection<RibbonItem>
    {
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class RibbonButton : RibbonItem
    {
    }

    public class RibbonListButton : RibbonButton
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonRowPanel : RibbonItem
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }
}
