/*
 * Data shapes for distributor checkouts: one offered until a given time, and the feature set and
 * expiry of the one currently held.
 */
using System;
using System.Collections.Generic;

namespace Valdanix.DockLicensing
{
    public class AvailableCheckoutDetails
    {
        public string Id { get; set; }

        public DateTime AvailableUntil { get; set; }
    }

    public class CurrentCheckoutDetails
    {
        public ISet<string> Features { get; set; }

        public DateTime ValidUntil { get; set; }
    }
}
