using System.Net.Http;
using System.Threading.Tasks;

namespace Valdanix.DrareVan.Services.WebServices
{
    public interface IEmailService
    {
        Task<HttpResponseMessage> SendEmail(string url, object data);
    }
}
