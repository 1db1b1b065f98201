/*
 * Declares a Prism event that carries no data to its subscribers.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class LoadPreviousViewModelEvent : PubSubEvent { }
}
