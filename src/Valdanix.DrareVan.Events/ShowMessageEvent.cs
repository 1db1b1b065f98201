/*
 * Prism event that hands one message string to its subscribers.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class ShowMessageEvent: PubSubEvent<ShowMessageEventArgs> { }

    public class ShowMessageEventArgs
    {
        public string Message { get; set; }
    }
}
