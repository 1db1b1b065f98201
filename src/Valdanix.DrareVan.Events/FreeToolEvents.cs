/*
 * Groups three Prism events: a payload-free load signal, a completion event whose args carry one
 * ProductModel, and a payload-free cancellation signal.
 */
using Valdanix.DrareVan.Models;
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class FreeToolLoadEvent : PubSubEvent
    { }

    public class FreeToolActivationCompleteEvent : PubSubEvent<FreeToolActivationCompleteEventArgs>
    { }

    public class FreeToolActivationCompleteEventArgs
    {
        public ProductModel ActivatedFreeTool { get; set; }
    }

    public class FreeToolRegistrationCancelledEvent : PubSubEvent { }
}
