using System;
using System.Collections.Generic;

namespace Ac.Licensing.Models
{
    public interface ILicenseItem
    {
        string ActivationKey { get; }
        string ProductGuid { get; }
        string LicenseType { get; }
        bool IsTrial { get; }
        bool IsSubscription { get; }
        bool IsNetworkLicence { get; }
        DateTime ValidUntil { get; }
        DateTime MaintenanceValidUntil { get; set; }
        IDictionary<string, string> Tags { get; }
        IEnumerable<string> Features { get; }
        int LicenseLifeCycle { get; set; }
    }
}
