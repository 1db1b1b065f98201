/*
 * Maps one changelog entry from JSON, with lowercase keys, into a version, a date string and its
 * list of change lines.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Models
{
    public class ChangeLogModel
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("changelog")]
        public List<string> Changelog { get; set; }
    }

}
