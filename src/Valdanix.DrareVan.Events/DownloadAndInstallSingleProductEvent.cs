/*
 * Defines a Prism event whose payload names a product by name and GUID string and also carries a
 * ProductModel group and an AppModel feature. The class requires none of them, so any may be null.
 */
using Valdanix.DrareVan.Models;
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public class DownloadAndInstallSingleProductEvent : PubSubEvent<DownloadAndInstallSingleProductEventArgs> { }

    public class DownloadAndInstallSingleProductEventArgs
    {
        public string ProductName { get; set; }
        public string ProductGuid { get; set; }
        public ProductModel ProductGroup { get; set; }
        public AppModel ProductFeature { get; set; }
    }
}
