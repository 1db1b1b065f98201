/*
 * Defines a Prism event whose payload identifies a pack by its GUID string, its name and its short
 * name.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class StartFreeToolActivationEvent : PubSubEvent<StartFreeToolActivationEventArgs> { }

    public class StartFreeToolActivationEventArgs
    {
        public string PackGuid { get; set; }
        public string PackName { get; set; }
        public string PackShortName { get; set; }
    }
}
