/*
 * Declares a Prism event with no payload, so subscribers learn only that it fired.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class ActivationCancelledEvent : PubSubEvent { }
}
