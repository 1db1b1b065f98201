/*
 * Maps one JSON entry pairing an app GUID with its app short name.
 */
using Newtonsoft.Json;
using System;

namespace Valdanix.DrareVan.Models
{
    public class ProductGuidMapModel
    {
        [JsonProperty("Guid")]
        public string Guid { get; set; }

        [JsonProperty("AppShortName")]
        public string AppShortName { get; set; }        
    }
}
