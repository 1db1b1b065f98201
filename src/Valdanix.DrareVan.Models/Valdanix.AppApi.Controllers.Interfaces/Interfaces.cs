using Autodesk.Revit.UI;
using Valdanix.AppApi.Models.Menu;

namespace Valdanix.AppApi.Controllers.Interfaces
{
    /// <summary>
    /// Implemented by a tool's class named in its package ("DocableMenuClass"): builds the tool's Dock menu.
    /// </summary>
    public interface IDocableMenuCreator
    {
        DocableMenu CreateDocableAplicationMenus(UIApplication uiApp);
    }

    /// <summary>
    /// Implemented by a tool's command the Dock starts from a menu item.
    /// </summary>
    public interface ISmartRevitAppWithResult
    {
        Result Start(UIApplication uiApp);
    }
}
