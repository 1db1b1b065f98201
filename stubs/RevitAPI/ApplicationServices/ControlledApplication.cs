// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// The application-level events; the stand-in host raises them from UIControlledApplication.OpenDocument/CloseDocument.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        internal void RaiseDocumentOpened(Document document)
        {
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        }

        internal void RaiseDocumentClosed()
        {
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs());
        }
    }

    /// <summary>Revit's application; named by the Dock's code only in a using alias.</summary>
    public class Application
    {
    }
}
