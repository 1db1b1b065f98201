using System.Collections.Generic;
using System.Threading.Tasks;
using Valdanix.DrareVan.Models;

namespace Valdanix.DrareVan.Services.Installation
{
    public interface IAppDownloader
    {
        Task<List<AppModel>> DownloadSingleProduct(ProductModel product, bool isAutoInstall, bool? isUpdate = false);

        Task<List<AppModel>> DownloadMultipleProducts(List<ProductModel> products, bool isAutoInstall = false, bool? isUpdate = false);
    }
}
