// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// An external event and the data handed to an external command. Revit runs a raised event's
// handler at its next chance in API context; the stand-in runs it at once, on the raising thread,
// with the latest session's UIApplication.

namespace Autodesk.Revit.UI
{
    public class ExternalEvent
    {
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            _handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            return new ExternalEvent(handler);
        }

        public void Raise()
        {
            _handler.Execute(UIControlledApplication.Current?.UIApplication);
        }
    }

    public class ExternalCommandData
    {
        // Revit creates it; the Dock's code finds this ctor by reflection
        internal ExternalCommandData()
        {
        }

        public UIApplication Application { get; set; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : System.EventArgs
    {
    }
}
