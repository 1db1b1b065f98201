/*
 * Defines a Prism event whose payload holds a list of ProductModel to install, which is null until
 * a publisher assigns it.
 */
using System.Collections.Generic;
using Valdanix.DrareVan.Models;
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class DownloadAndInstallMultipleProductsEvent: PubSubEvent<DownloadAndInstallMultipleProductsEventArgs> { }

    public class DownloadAndInstallMultipleProductsEventArgs
    {
        public List<ProductModel> ProductsToInstall { get; set; }
    }
}
