/*
 * Defines a Prism event whose payload wraps a list of ProductModel, which is null until the
 * publisher sets it.
 */
using Valdanix.DrareVan.Models;
using Prism.Events;
using System.Collections.Generic;

namespace Valdanix.DrareVan.Events
{
    public class RecentlyInstalledFeaturesEvent : PubSubEvent<RecentlyInstalledFeaturesPayload> { }

    public class RecentlyInstalledFeaturesPayload
    {
        public List<ProductModel> RecentlyInstalledFeatures { get; set; }
    }
}
