namespace Valdanix.DrareVan.UI.Controllers
{
    /// <summary>
    /// Raises the Revit external event of the running <see cref="RevitEventsController"/>, whose handler
    /// (<see cref="RevitExternalEventHandler"/>) runs the tasks queued in <see cref="ExternalEventExecutor"/>.
    /// </summary>
    public static class ExternalEventsController
    {
        #region Fields

        private static RevitEventsController _revitEventsController;

        #endregion

        #region Methods

        /// <summary>Sets the controller whose external event is raised.</summary>
        public static void Init(RevitEventsController revitEventsController)
        {
            _revitEventsController = revitEventsController;
        }

        /// <summary>Asks Revit to run the external event handler at its next opportunity.</summary>
        public static void RaiseEvent()
        {
            _revitEventsController?.RaiseSimplyEvent();
        }

        #endregion
    }
}
