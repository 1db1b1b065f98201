/*
 * Declares a payload-free Prism event, which is obtained from an event aggregator by its type.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class DownloadAndInstallDockUpdate: PubSubEvent { }
}
