/*
 * Defines a Prism event whose payload identifies a product by name, short name and GUID, all held
 * as strings.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class StartTrialActivationEvent : PubSubEvent<StartTrialActivationEventArgs> { }

    public class StartTrialActivationEventArgs
    {
        public string ProductName { get; set; }
        public string ProductShortName { get; set; }
        public string ProductGuid { get; set; }
    }
}
