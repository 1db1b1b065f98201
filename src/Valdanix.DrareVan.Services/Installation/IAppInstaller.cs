using System.Collections.Generic;
using Valdanix.DrareVan.Models;

namespace Valdanix.DrareVan.Services.Installation
{
    public interface IAppInstaller
    {
        /// <summary>
        /// Installs the product's downloaded apps; returns the apps installed, or null on failure.
        /// </summary>
        List<AppModel> InstallProduct(ProductModel product);

        List<AppModel> InstallMultipleProducts(List<ProductModel> products);

        List<AppModel> InstallProductUpdate(ProductModel product);

        List<AppModel> InstallMultipleProductUpdates(List<ProductModel> products);
    }
}
