/*
 * Revit command that opens the about form modelessly and reports success without changing the
 * document.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Valdanix.DrareVan.UI.Views;

namespace Valdanix.DrareVan.Commands
{
    [Transaction(TransactionMode.ReadOnly)]
    [Journaling(JournalingMode.NoCommandData)]
    public class cAbout : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            FormAboutBox aboutForm=new FormAboutBox();
            aboutForm.Show();
            return Result.Succeeded;
        }
    }
}
