/*
 * Tests whether some license item's feature list contains every app short name in a submitted set,
 * returning true at the first license that does.
 */
using Ac.Licensing.Models;
using Valdanix.DrareVan.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.UI.Utils
{
    public class FeaturesHelper
    {
        //Method is checking if any of comply licence feature set is matching with all submitted features
        public static bool IsFeaturesSetExist(List<AppModel> features, List<ILicenseItem> allLicenses)
        {
            foreach (ILicenseItem license in allLicenses)
            {
                // Intersect keeps distinct values, so names [A, B] against features [A, B, C] give
                // 2, equal to features.Count(), and true; a repeated name like [A, A] gives 1
                // against 2, and an empty set matches the first license.
                var matchingFeaturesCount = features.Select(x => x.AppShortName).Intersect(license.Features.ToList()).Count();
                var licenseItemFeaturesMatchingCount = license.Features.ToList().Intersect(features.Select(x => x.AppShortName)).Count();
                if (matchingFeaturesCount == licenseItemFeaturesMatchingCount && matchingFeaturesCount == features.Count())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
