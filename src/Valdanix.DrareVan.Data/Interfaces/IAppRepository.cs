/*
 * Common contract for app sources: a product list, the source's RepositoryType, a fetch of all
 * products and a reload.
 */
using Valdanix.DrareVan.Models;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Data.Interfaces
{
    public interface IAppRepository
    {
        IEnumerable<ProductModel> AllProducts { get; }
        RepositoryType RepositorySource { get; }
        IEnumerable<ProductModel> GetAllProducts();
        void Reload();
    }
}
