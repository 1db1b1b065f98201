// Stand-in of Autodesk Revit's AdWindows (Autodesk.Windows), the host program's ribbon: not the real
// library. Only the members the Dock's code calls. It holds no WPF type, so it also loads under Mono.
// The Revit stand-in (stubs/RevitAPI) puts every tab, panel and button it creates into Ribbon.
using System;

namespace Autodesk.Windows
{
    /// <summary>The host's ribbon and main window.</summary>
    public static class ComponentManager
    {
        /// <summary>Handle of Revit's main window; there is no window here.</summary>
        public static IntPtr ApplicationWindow { get; set; } = IntPtr.Zero;

        /// <summary>The ribbon holding every tab the host and the add-ins created.</summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }
}
