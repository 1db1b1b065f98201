/*
 * Prism event that hands one message string to its subscribers.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class ErrorOccuredEvent : PubSubEvent<ErrorOccuredEventArgs> { }

    public class ErrorOccuredEventArgs
    {
        public string Message { get; set; }
    }
}
