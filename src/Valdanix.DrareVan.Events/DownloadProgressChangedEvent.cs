/*
 * Defines a Prism event whose payload pairs an integer Value with the product name and app name
 * strings it concerns.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{

    public class DownloadProgressChangedEvent : PubSubEvent<DownloadProgressChangedEventArgs>{ }

    public class DownloadProgressChangedEventArgs
    {
        public int Value { get; set; }
        public string ProductName { get; set; }
        public string AppName { get; set; }
    }
}
