/*
 * Contract for merging product lists from several IAppRepository sources into one product
 * sequence.
 */
using System.Collections.Generic;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Models;

namespace Valdanix.DrareVan.Data.Repositories.Interfaces
{
    public interface IRepositoryMerger
    {
        IEnumerable<ProductModel> MergeProductLists(List<IAppRepository> appRepositories);
    }
}
