/*
 * Extends IAppRepository with lookups of apps by short name and of one product by guid, name and
 * short name.
 */
using Valdanix.DrareVan.Models;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Data.Interfaces
{
    public interface IAllAppsRepository : IAppRepository
    {
        List<AppModel> GetAppsByAppShortName(string feature);
        ProductModel GetProductByName(string guid, string name, string shortName);
    }
}
