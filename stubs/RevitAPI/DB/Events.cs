// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// Arguments of the document events ControlledApplication raises.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentClosedEventArgs : EventArgs
    {
    }
}
