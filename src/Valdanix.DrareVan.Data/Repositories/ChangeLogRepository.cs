/*
 * Downloads a change log as a JSON list of ChangeLogModel entries when the server is reachable. It
 * returns null if there is no connection or if an exception occurs, and the exception is logged.
 */
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Data.Repositories
{
    public class ChangeLogRepository
    {
        public List<ChangeLogModel> GetChangeLogRepository(string changeLogUrl)
        {
            List<ChangeLogModel> result = null;
            try
            {
                LoggerInternal.WriteLine("InfoId:aa068d7d-c00f-4173-a0a6-15af601af54a\nChange Log source retrieve started.");
                // The flag is appended with "&", so the caller's URL is expected to already
                // contain a query. For example, "x?id=5" becomes "x?id=5&json=true".
                string query = $"{changeLogUrl}&json=true";

                if (InternetConnectionService.ServerConnectionAvailable())
                {
                    result = JsonDeserializer<List<ChangeLogModel>>.DeserializeJsonFromUrl(query);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:6218e4a2-fecc-4181-8fae-1140ff833f15\nUnexpected error occurred\nAppstore source retrieve failed.", ex);
            }
            LoggerInternal.WriteLine("MessageId:de863efd-e7bf-4127-bdc7-6d1e32d3910c\nReturning App Store Source\nProducts count: " + (result?.Count().ToString() ?? "null"));
            return result;
        }
    }
}
