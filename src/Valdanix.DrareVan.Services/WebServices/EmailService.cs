using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Themes;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Valdanix.DrareVan.Services.WebServices
{
    public class EmailService : IEmailService
    {
        /// <summary>
        /// Makes an async form post request with the vendor value and the given data and returns the response
        /// </summary>
        /// <param name="url">The address to post to.</param>
        /// <param name="data">The form data to send.</param>
        /// <returns>The response, or null if the request failed.</returns>
        public async Task<HttpResponseMessage>  SendEmail(string url, object data)
        {
            

            using HttpClient client = new HttpClient();

            client.DefaultRequestHeaders.Add("RevitVersion", DockConstant.CurrentRevitVersion);
            client.DefaultRequestHeaders.Add("DockVersion", DockConstant.DockVersion);
                    
            using var stringContent = new StringContent(string.Format("Vendor={0}&{1}", ThemeManager.GetVendorValue(), data), System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");

            HttpResponseMessage response = null;

            try
            {
                 response = await client.PostAsync(url, stringContent);    

            }
            catch (Exception ex)
            {
                Logger.LoggerInternal.WriteLine($"ErrId:251b7b9ee5a4460fb225b14471bd442d\nUnexpected error occurred\nSend mail error: {ex}");                
                Logger.LoggerInternal.WriteLine("Send mail error:");
                Logger.LoggerInternal.WriteLine(ex.ToString());
            }

            return response;

        }

    }
}
