/*
 * Payload-free Prism event whose subscribers register a parameterless action to handle it.
 */
using Prism.Events;
using Valdanix.DrareVan.Models;

namespace Valdanix.DrareVan.Events
{
    public class GoBackToAllAppsEvent : PubSubEvent { }
}
