/*
 * Contract for anything that can return the current AppStoreSource object.
 */
using Valdanix.DrareVan.Models.DTO;

namespace Valdanix.DrareVan.Data.Interfaces
{
    public interface IAppStoreSourceRepository
    {
        AppStoreSource GetAppStoreSource();
    }
}
