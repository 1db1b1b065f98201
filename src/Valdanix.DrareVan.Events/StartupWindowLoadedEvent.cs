/*
 * Declares a Prism event with no payload, which signals only by being published.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class StartupWindowLoadedEvent : PubSubEvent { }
}
