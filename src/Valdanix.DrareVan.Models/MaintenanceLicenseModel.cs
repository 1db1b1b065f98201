/*
 * Maps a maintenance license record from snake_case JSON into properties, including start and end
 * dates kept as raw strings and both a single GUID and a GUID list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Models
{
    public class MaintenanceLicenseModel
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("start_date")]
        public string StartDate { get; set; }

        /// <summary>
        /// The JSON end_date key fills ValidUntil, left as an unparsed string.
        /// </summary>
        [JsonProperty("end_date")]
        public string ValidUntil { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }


        [JsonProperty("guid")]
        public string Guid { get; set; }

        /// <summary>
        /// A list of GUIDs read from the "guids" key, separate from the single "guid" value above.
        /// </summary>
        [JsonProperty("guids")]
        public List<string> Guids { get; set; }

        [JsonProperty("refresh")]
        public bool Refresh { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("product_code")]
        public string ProductCode { get; set; }


    }
}
