/*
 * Defines a Prism event whose payload carries a single reactivation key string.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{

    public class StartReactivationEvent : PubSubEvent<StartReactivationEventArgs> { }

    public class StartReactivationEventArgs
    {
        public string ReactivationKey { get; set; }
    }
}
