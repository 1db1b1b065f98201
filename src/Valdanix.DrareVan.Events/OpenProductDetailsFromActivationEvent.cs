/*
 * Defines a Prism event whose payload pairs a ProductModel with a LicenseListItemModel. Either one
 * stays null unless the publisher assigns it.
 */
using Valdanix.DrareVan.Models;
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class OpenProductDetailsFromActivationEvent : PubSubEvent<OpenProductDetailsFromActivationEventArgs>
    {

    }

    public class OpenProductDetailsFromActivationEventArgs
    {
        public ProductModel Product { get; set; }
        public LicenseListItemModel License { get; set; }
    }
}
