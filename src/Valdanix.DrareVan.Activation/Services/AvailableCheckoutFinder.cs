/*
 * Picks the license checkout entry that covers a set of requested feature names. Online, each
 * entry's Id is split into app names with "Execute" dropped. A first pass looks for an entry whose
 * names contain every requested feature. If none is found and more than one feature was asked for,
 * a second pass accepts an entry with several names that are all requested. Offline, one current
 * checkout is returned only when its non-"Execute" features cover all requested ones.
 */
using Valdanix.DockLicensing;
using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Activation.Services
{
    public class AvailableCheckoutFinder
    {
        public AvailableCheckoutDetails FindMatchingCheckout(List<string> features, List<AvailableCheckoutDetails> availableCheckout)
        {
            var map = new Dictionary<AvailableCheckoutDetails, List<string>>();

            foreach (var checkoutDetails in availableCheckout)
            {
                // Commas and colons both separate names, so an Id of "A,B:Execute" gives
                // ["A","B","Execute"], which becomes ["A","B"] once "Execute" is removed.
                List<string> appNameList = checkoutDetails.Id.Split(',', ':').ToList();
                appNameList.RemoveAll(s => s == "Execute");
                map.Add(checkoutDetails, appNameList);
            }

            AvailableCheckoutDetails matchedCheckout = null;
            foreach (var item in map)
            {
                // There is no break, so the last matching entry wins. An empty features list
                // satisfies All for every entry, which returns the last entry.
                if (features.All(v => item.Value.Any(a => a == v)))
                {
                    matchedCheckout = item.Key;
                }
            }

            // Fallback pass, e.g. features ["A","B","C"] with no full match accepts an entry named
            // ["A","B"]; single-name entries are skipped here.
            if (matchedCheckout == null && features.Count > 1)
            {
                foreach (var item in map)
                {
                    if (item.Value.Count > 1)
                    {
                        if (item.Value.All(v => features.Any(f => f == v)))
                        {
                            matchedCheckout = item.Key;
                        }
                    }
                }
            }
            return matchedCheckout;
        }

        public CurrentCheckoutDetails FindMatchingCheckoutOffline(List<string> features, CurrentCheckoutDetails checkout)
        {
            // Counts the checkout's requested non-"Execute" features and compares the count with
            // the request, e.g. ["A","B"] against ["A","B","C","Execute"] gives 2 == 2, so the
            // checkout is returned.
            if (checkout.Features.Where(x => x != "Execute").Where(a => features.Any(x => x == a)).Count() == features.Count())
            {
                return checkout;
            }
            else
            {
                return null;
            }
        }
    }
}
