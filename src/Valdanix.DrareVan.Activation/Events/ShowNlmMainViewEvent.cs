/*
 * Prism PubSubEvent with no payload, shared through an event aggregator.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Activation.Events
{
    public class ShowNlmMainViewEvent : PubSubEvent { }
}
