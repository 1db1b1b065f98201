/*
 * Defines a Prism event whose payload carries a list of product name strings and a list of
 * ILicenseItem. Both default to null.
 */
using Ac.Licensing.Models;
using Prism.Events;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Events
{
    public class ShowHelpForProductEvent : PubSubEvent<ShowHelpForProductEventArgs> { }

    public class ShowHelpForProductEventArgs
    {
        public List<string> ProductNameList { get; set; }
        public List<ILicenseItem> ActiveLicenses { get; set; }
    }
}
