/*
 * Extends IAppRepository with listing installed apps and finding one installed app by its GUID.
 */
using Valdanix.DrareVan.Models;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Data.Interfaces
{
    public interface IInstalledAppRepository : IAppRepository
    {
        List<AppModel> GetInstalledApps();
        AppModel GetInstalledAppByAppGuid(string appGuid);
    }
}
