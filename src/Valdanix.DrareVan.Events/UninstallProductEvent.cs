/*
 * Defines a Prism event that carries a single ProductModel in its args object.
 */
using Valdanix.DrareVan.Models;
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class UninstallProductEvent : PubSubEvent<UninstallProductEventArgs> { }

    public class UninstallProductEventArgs
    {
        public ProductModel Product { get; set; }
    }
}
