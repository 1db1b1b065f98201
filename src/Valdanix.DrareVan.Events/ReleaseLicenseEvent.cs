/*
 * Declares a Prism event whose subscribers receive no payload when it is published.
 */
using Valdanix.DrareVan.Models;
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class ReleaseLicenseEvent : PubSubEvent { }
}
