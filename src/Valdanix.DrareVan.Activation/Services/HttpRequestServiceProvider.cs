/*
 * Posts a license request model to a URL and hands back the raw HTTP response. The model is sent
 * as indented JSON in a form field named "data", with the Revit and Dock versions as headers. Any
 * exception is logged and shown to the user in a message box, and null is returned, which callers
 * treat as no answer. Disposing the returned response is left to the caller.
 */
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.Constants;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Valdanix.DrareVan.Activation.Services
{
    public class HttpRequestServiceProvider
    {
        public HttpRequestServiceProvider()
        {
        }

        public async Task<HttpResponseMessage> SendClientInfoAndGetResponse(LicenseRequestModel request, string url)
        {
            HttpResponseMessage response = null;
            try
            {
                // A new client is made and disposed per call; the response outlives it and is
                // returned undisposed.
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                    client.DefaultRequestHeaders.Add("DockVersion", DockConstant.DockVersion);


                    string json = JsonConvert.SerializeObject(request, Formatting.Indented);
                    // Only '+' and '&' are percent-encoded, because in form encoding a raw '+'
                    // reads as a space and a raw '&' starts a new field.
                    json = json.Replace("+", "%2B");
                    json = json.Replace("&", "%26");
                    var content = new StringContent("data=" + json, Encoding.UTF8, "application/x-www-form-urlencoded");

                    response = await client.PostAsync(url, content);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine($"ErrId:d4086952c7404f2584fea64fd2bbf61d\nUnexpected connection to:\n{url}", ex);
                // The message uses a translated text for the key, or the English fallback, filled
                // with the URL and the exception message.
                MessageBox.Show(string.Format(Mui.MuiHelper.TranslateText("messageUnexpectedConnectionError", "Unexpected connection to:\n{0},\nerror occurred:\n{1}"), url, ex.Message));
            }
            return response;
        }
    }
}
