// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// The interfaces an add-in implements and the result it hands back.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded = 0
    }

    /// <summary>An add-in Revit starts and stops (named in the .addin manifest, Type="Application").</summary>
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>A command Revit runs when its ribbon button is pressed.</summary>
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>The work an ExternalEvent runs in Revit's API context.</summary>
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    /// <summary>What a dockable pane's content implements; Revit calls SetupDockablePane when the pane is registered.</summary>
    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }
}
