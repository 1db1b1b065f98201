/*
 * Holds one license record as the ILicenseItem contract requires, with validity dates, flags,
 * features, product identity and tags, plus a derived license-type label.
 */
using Ac.Licensing.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.ExtensionMethods;
using System;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Models
{
    public class LicenseItemModel : ILicenseItem
    {
        public string ActivationKey { get; set; }
        public DateTime ValidUntil { get;  set; }
        public bool IsTrial { get; set; }
        public bool IsSubscription { get; set; }
        public bool IsNetworkLicence { get; set; }
        public IEnumerable<string> Features { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public int LicenseLifeCycle { get; set; }
        public DateTime MaintenanceValidUntil { get;  set; }
        public string ProductGuid { get; set; }

        public string LicenseType
        {
            get
            {
                // Any license that is not a subscription, including one with IsNetworkLicence set,
                // is labelled "Trial".
                if (IsSubscription)
                {
                    return "Subscription"; 
                }

                return "Trial";
            }
        }
        public IDictionary<string, string> Tags { get; set; }
    }
}
