/*
 * Defines a Prism event whose payload carries three strings about one product: its name, GUID and
 * app short name.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class AddToRecentlyUsedProductsEvent : PubSubEvent<AddToRecentlyUsedProductsEventArgs> { }

    public class AddToRecentlyUsedProductsEventArgs
    {
        public string ProductName { get; set; }
        public string ProductGuid { get; set; }
        public string ProductAppShortName { get; set; }
    }
}
