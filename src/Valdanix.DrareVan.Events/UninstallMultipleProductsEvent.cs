/*
 * Defines a Prism event whose payload holds a list of ProductModel, which is null unless the
 * publisher assigns one.
 */
using System.Collections.Generic;
using Valdanix.DrareVan.Models;
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class UninstallMultipleProductsEvent: PubSubEvent<UninstallMultipleProductsEventArgs> { }

    public class UninstallMultipleProductsEventArgs
    {
        public List<ProductModel> ProductsToUninstall { get; set; }
    }
}
