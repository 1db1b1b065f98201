using System.Collections.Generic;
using System.Threading.Tasks;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Services.WebServices;

namespace Valdanix.DrareVan.Services
{
    public static class RepositoryOptionProvider
    {
        public static IEnumerable<ProductModel> AppsStore;

        public static List<MaintenanceLicenseModel> MaintenanceDates;

        public static List<ProductGuidMapModel> ProductGuidMapList;

        public static List<ProductGuidMapModel> GetProductGuidMapList()
        {

            if (ProductGuidMapList != null)
            {
                return ProductGuidMapList;
            }


            Task.Run(async () =>
            {
                LicenseMaintenanceDatesWebRequestService requestS = new LicenseMaintenanceDatesWebRequestService();
                await requestS.CreateGuidMapModelsAsync();
            });

            return ProductGuidMapList ?? new List<ProductGuidMapModel>();

        }


    }
}
