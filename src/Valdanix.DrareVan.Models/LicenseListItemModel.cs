/*
 * Describes one row of a license list, combining product, activation status, license type, expiry,
 * features and borrowing state, with a readable ToString summary.
 */
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.ExtensionMethods;
using System;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Models
{
    public class LicenseListItemModel
    {
        public string ProductName { get; set; }
        public ProductModel ProductFull { get; set; }
        public AppActivationStatus ActivationStatus { get; set; }
        public LicenseType LicenseType { get; set; }
        /// <summary>
        /// Text form of the expiry shown alongside LicExpirationDate; the class does not derive
        /// either from the other.
        /// </summary>
        public string ExpirationDate { get; set; }
        public DateTime LicExpirationDate { get; set; }
        public string LicenseKey { get; set; }
        public List<string> Features { get; set; }
        public bool SelectedForRemoval { get; set; }
        public bool IsInstalled { get; set; }
        public bool IsBorrowed { get; set; }
        public string BorrowedUntil { get; set; }

        public override string ToString()
        {
            // Features must be non-null when this is called, since its Count is read directly.
            return $"Name - {ProductName}, License type - {LicenseType}, Activation status - {ActivationStatus}, Features count - {Features.Count}";
        }
    }
}
