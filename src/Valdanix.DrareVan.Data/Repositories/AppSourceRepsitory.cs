/*
 * Fetches the app store source description as JSON from a URL built by AppStoreSourceConstants,
 * but only when InternetConnectionService reports that the server is reachable. It returns null
 * when there is no connection or the download or deserialization fails, and the failure is logged
 * rather than thrown.
 */
using Ac.Dock.AppRemover.Model;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.DTO;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.DrareVan.Themes;
using System;
using System.Linq;

namespace Valdanix.DrareVan.Data.Repositories
{
    public class AppSourceRepsitory : IAppStoreSourceRepository
    {
        public AppStoreSource GetAppStoreSource()
        {
            AppStoreSource result = null;
            try
            {
                LoggerInternal.WriteLine("InfoId:f5f099b7-5dca-4d7f-937d-056b0aec8e82\nAppstore source retrieve started.");
                // The results of this call and the property read below are discarded, so these
                // lines matter only for what they do beyond returning a value, before the URL is
                // built.
                ThemeManager.GetVendorValue();
                _ = RegistyConstants.CurrentRevitVersion;
                var appStoreUrl = AppStoreSourceConstants.GetAppStoreSourceUrl();

                if (InternetConnectionService.ServerConnectionAvailable())
                {
                    result = JsonDeserializer<AppStoreSource>.DeserializeJsonFromUrl(appStoreUrl);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:96383ce920d44af3aee446eaeadff2ff\nUnexpected error occurred\nAppstore source retrieve failed.", ex);
            }
            // Logs "null" when no source was loaded, or when the source has no product collection.
            LoggerInternal.WriteLine("MessageId:eb741d6884814d31b83983a4cda77a7d\nReturning App Store Source\nProducts count: " + (result?.Products?.Count().ToString() ?? "null"));
            return result;
        }
    }
}
