using Valdanix.DrareVan.Models;
using System;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Activation.Services
{
    /// <summary>
    /// Body of the licence requests posted to the vendor's web service (trial, activation report, deactivation).
    /// </summary>
    public class LicenseRequestModel
    {
        public ClientInfoModel ClientData { get; set; }
        public List<string> RequestedFeatures { get; set; } = new List<string>();
        public bool IsAppStore { get; set; }
        public bool IsTrial { get; set; }
        public bool IsSubscription { get; set; }
        public bool IsNetworkLicence { get; set; }
        public string TrialType { get; set; }
        public string Code { get; set; }
        public string DockLanguage { get; set; }
        public string GroupName { get; set; }
        public string RequestedFeaturesProductGuid { get; set; }
        public string ActivationKey { get; set; }
        public string LicenseType { get; set; }
        public DateTime ValidUntil { get; set; }
    }
}
