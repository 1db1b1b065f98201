using Valdanix.DrareVan.Models.Constants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Valdanix.DrareVan.Models.ExtensionMethods
{
    /// <summary>
    /// Provides methods to fetch and parse changelog data from a remote URL.
    /// </summary>
    public class ChangeLogHelper
    {
        /// <summary>
        /// Fetches the changelog from the given URL and returns a formatted string of recent changes.
        /// </summary>
        /// <param name="changeLogUrl">The base URL to fetch the changelog from.</param>
        /// <returns>A formatted string containing up to 5 recent changelogs.</returns>
        public string BuildChangeLog(string changeLogUrl)
        {
            string url = changeLogUrl + "&json=true";
            string changeLog = string.Empty;

            using (WebClient wc = new WebClient())
            {
                // Add required headers to the request
                wc.Headers.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                wc.Headers.Add("DockVersion", DockConstant.DockVersion);

                List<ChangeLogModel> parsedData = null;
                try
                {
                    parsedData = JsonDeserializer<List<ChangeLogModel>>.DeserializeJsonFromUrl(url);
                }
                catch
                {
                    // no changelog (no url, no connection): empty text
                }

                if (parsedData != null && parsedData.Any())
                {
                    // Get the first 5 changelogs in reverse order
                    List<ChangeLogModel> changelogs = parsedData
                        .Where(x => x.Changelog?.Any() == true)
                        .Reverse()
                        .Take(5)
                        .ToList();

                    // Build the formatted changelog string
                    changeLog = string.Join("\n", changelogs?.Select(x => "\n" + IsoDateStringToDateTimeConverter(x.Date) + " -  v." + x.Version + "\n" + string.Join("\n", x.Changelog)));

                    // Remove the leading newline if present
                    if (changeLog.Length > 2)
                    {
                        changeLog = changeLog.Substring(1);
                    }
                }

                return changeLog;
            }
        }

        private string IsoDateStringToDateTimeConverter(string isodate)
        {
            try
            {
                DateTime dt = DateTime.Parse(isodate, null, DateTimeStyles.RoundtripKind);
                return dt.ToString("d", CultureInfo.InvariantCulture);
            }
            catch
            {
            }

            return "N/A";
        }
    }
}
