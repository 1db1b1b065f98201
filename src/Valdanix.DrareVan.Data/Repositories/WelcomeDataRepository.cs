/*
 * Fetches the welcome text from the intro URL as a JSON string array, sending the current host and
 * dock versions as request headers. Any exception in the request or in parsing makes it return
 * null.
 */
using System.Threading.Tasks;
using Valdanix.DrareVan.Themes;
using System.Collections.Generic;
using System.Net.Http;
using System;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Services.Utils;

namespace Valdanix.DrareVan.Data.Repositories
{
    public class WelcomeDataRepository : Data.Interfaces.IWelcomeDataRepository
    {
        public async Task<List<string>> GetWelcomeDataAsync()
        {
            try
            {
                using var http = new HttpClient();
                http.DefaultRequestHeaders.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                http.DefaultRequestHeaders.Add("DockVersion", DockConstant.DockVersion);

                using var response =await http.GetAsync(AppStoreSourceConstants.GetIntroUrl());

                // A non-success status throws here and ends in the same null result.
                response.EnsureSuccessStatusCode();

                return JsonDeserializer<List<string>>.DeserializeJson(await response.Content.ReadAsStringAsync());
            }
            catch
            {
                //ignore
            }

            return null;
        }
    }
}
