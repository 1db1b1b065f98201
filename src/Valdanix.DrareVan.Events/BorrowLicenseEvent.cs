/*
 * Defines a Prism event that carries one ProductModel, which stays null unless the publisher sets
 * it.
 */
using Valdanix.DrareVan.Models;
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class BorrowLicenseEvent : PubSubEvent<BorrowLicenseEventArgs>
    {
    }

    public class BorrowLicenseEventArgs
    {
        public ProductModel ProductToBorrow { get; set; }
    }
}
