using System.Collections.Generic;

namespace Valdanix.DrareVan.UI.Controllers
{
    /// <summary>
    /// Keeps, for the Revit session, the notifications the user closed ("Remind later"),
    /// so that they are not shown again until Revit restarts.
    /// </summary>
    public static class NotificationController
    {
        #region Properties

        /// <summary>Closed trial notifications, keyed by product name and expiry date.</summary>
        public static Dictionary<string, bool> TrialNotifications { get; } = new Dictionary<string, bool>();

        /// <summary>Closed subscription/maintenance ending notifications.</summary>
        public static Dictionary<string, bool> SubscriptionNotifications { get; } = new Dictionary<string, bool>();

        /// <summary>Closed product group expiration notifications.</summary>
        public static Dictionary<string, bool> ProducGroupNotifications { get; } = new Dictionary<string, bool>();

        #endregion
    }
}
