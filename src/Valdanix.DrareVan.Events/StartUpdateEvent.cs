/*
 * Defines a Prism event whose payload holds one ProductModel and a sequence of them. The class
 * does not require either one to be set.
 */
using Valdanix.DrareVan.Models;
using Prism.Events;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Events
{
    public class StartUpdateEvent : PubSubEvent<StartUpdateEventArgs> { }

    public class StartUpdateEventArgs
    {
        public ProductModel ProductToUpdate { get; set; }
        public IEnumerable<ProductModel> ProductsToUpdate { get; set; }
    }
}
