/*
 * A Prism event with no payload, fetched by type from an IEventAggregator.
 */
using Prism.Events;

namespace Valdanix.DrareVan.UI.ViewModels
{
    internal class ShowWelcomeDataTestEvent : PubSubEvent
    {
    }
}
