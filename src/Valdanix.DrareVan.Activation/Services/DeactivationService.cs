/*
 * Asks the server to deactivate a license and reports whether it agreed. The license is mapped to
 * a request model with the given mapper. The model is posted to the deactivation URL through
 * HttpRequestServiceProvider, and the JSON reply is read. The result is true only when the reply's
 * success field equals 1.
 */
using Ac.Licensing.Models;
using Valdanix.DrareVan.Activation.Models;
using Valdanix.DrareVan.Repositories.Serialization;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace Valdanix.DrareVan.Activation.Services
{
    public class DeactivationService
    {
        public async Task<bool> DeactivateLicenseAsync(ILicenseItem license, IMapper<ILicenseItem, LicenseRequestModel> mapper)
        {
            LicenseRequestModel requestModel = mapper.Map(license);

            string url = Themes.AppStoreSourceConstants.GetDeactivationUrl();
            bool isDeactivated = false;

            HttpRequestServiceProvider webProvider = new HttpRequestServiceProvider();
            var response = await webProvider.SendClientInfoAndGetResponse(requestModel, url);
            // A null response means the post threw; the provider has already logged the error and
            // shown a message, so this just reports failure.
            if (response == null)
                return false;

            string responseBody = await response.Content.ReadAsStringAsync();

            // The body is re-encoded as UTF-16 bytes, an encoding the JSON reader detects as well
            // as UTF-8.
            using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(responseBody)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(LicenseResponceModel));
                // A reply that cannot be parsed throws out of this method, since nothing here
                // catches it.
                isDeactivated = ((LicenseResponceModel)serializer.ReadObject(stream)).success == 1;


                if (isDeactivated == true)
                    LoggerInternal.WriteLine("InfoId:b864bd99-8ea3-48f2-8138-82275dd42260\nDeactivation request sent");
                else
                    LoggerInternal.WriteLine("InfoId:35aa6dc8-8363-47ff-88ed-fed02b90d87b\nDeactivation request sent error");
            }

            return isDeactivated;
        }
    }
}
