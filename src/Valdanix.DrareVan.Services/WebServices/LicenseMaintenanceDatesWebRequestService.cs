using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Collections.Generic;
using Valdanix.DrareVan.Models;
using System.Linq;
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Models.Constants;
using System.Net;

using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Themes;

namespace Valdanix.DrareVan.Services.WebServices
{    
    public class LicenseMaintenanceDatesWebRequestService
    {        
        public async Task CreateGuidMapModelsAsync()
        {
            List<ProductGuidMapModel> result = null;

            LoggerInternal.WriteLine("MessageId:35ce08bd-7efa-4f7b-b7e4-c2ae4a46ef22\nReading  Guid Map Data from WEB API");


            try
            {

                var url = AppStoreSourceConstants.GetProductGuidMapUrl();
                HttpClientHandler handler = new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip};
                using (HttpClient httpClient = new HttpClient(handler))
                {

                    httpClient.DefaultRequestHeaders.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                    httpClient.DefaultRequestHeaders.Add("DockVersion", DockConstant.DockVersion);
                    httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("gzip"));

                    HttpResponseMessage response = await httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        string pd = await response.Content.ReadAsStringAsync();
                        pd = pd.Replace("+", "%2B");
                        pd = pd.Replace("&", "%26");
                        result = JsonConvert.DeserializeObject<List<ProductGuidMapModel>>(pd);

                    }

                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:2cd9e2f2-641f-4f49-b600-7398906d0b91\nUnexpected error occurred\nRead Guid Map Data from WEB API failed",  ex);
            }




            RepositoryOptionProvider.ProductGuidMapList = result;


        }

        /// <summary>
        /// Requests the maintenance dates for the given activation codes and stores the result
        /// </summary>
        /// <param name="data">The list of activation codes.</param>
        /// <returns>The maintenance license data, or null on failure.</returns>        
        public List<MaintenanceLicenseModel> GetMaintenanceDates(object data)
        {
            try
            {
                var codes = data as List<string>;

                string url = AppStoreSourceConstants.GetMaintenanceDatesUrl();

                foreach (var code in codes)
                {
                    url += "codes[]=" + code + "&";
                }

                try
                {
                    url += ("cid=" + System.Environment.MachineName);
                }
                catch (Exception ex)
                {
                    Valdanix.DrareVan.Services.Logger.LoggerInternal.WriteLine("$\"MessageId:cf4d0cf3-defd-4ecf-9412-c127ac080ce0\\nCan not read Machine Name", ex);
                }

                try
                {
                    Valdanix.DrareVan.Services.Logger.LoggerInternal.WriteLine($"MessageId:70812bfde54c4d43964dbaf9154cd2dc\nSend Maintenance dates Web request {codes?.Count ?? 0} activation key(s)");
                }
                catch
                {
                    Valdanix.DrareVan.Services.Logger.LoggerInternal.WriteLine($"MessageId:74d06a58-6803-4ec8-9223-64d6403afd4d\nSend Maintenance dates Web request");
                }


                HttpClient httpClient = new HttpClient();

                httpClient.DefaultRequestHeaders.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                httpClient.DefaultRequestHeaders.Add("DockVersion", DockConstant.DockVersion);

                List<MaintenanceLicenseModel> result = new List<MaintenanceLicenseModel>();

                string serverMaintenanceDateDataResponce = Task.Run(async () =>
                {
                    try
                    {
                        HttpResponseMessage response = await httpClient.GetAsync(url);
                        string pd = string.Empty;
                        if (response.IsSuccessStatusCode)
                        {
                            pd = await response.Content.ReadAsStringAsync();
                        }
                        return pd;
                    }
                    catch
                    {
                        return string.Empty;

                    }

                }).Result;

                
                if (!string.IsNullOrEmpty(serverMaintenanceDateDataResponce))
                {
                    result = JsonConvert.DeserializeObject<List<MaintenanceLicenseModel>>(serverMaintenanceDateDataResponce);
                }

                if (result != null)
                {
                    LoggerInternal.WriteLine($"MessageId:e41a2816c2454da8aa6d120f449059ff\nDeserialize Json from WEB API: maintenanceLicenses:\n{string.Join("\n", result.Select(x => $" | Code:{x.Code} | need to be refreshed:{x.Refresh.ToString()} | valid to:{x.ValidUntil}"))}");
                }
                else
                {
                    LoggerInternal.WriteLine($"MessageId:6bc333860368476aaeeb4cebdb0cd99c\nDeserialize Json from WEB API:\nNo maintenanceLicenses found");
                }

                RepositoryOptionProvider.MaintenanceDates = result;
                return result;
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:627d5d7e7d93433c93b572433174c8df\nUnexpected error occurred\nRead Maintenance dates Data from WEB API failed", ex);

            }

            return null;

        }



    }
}
