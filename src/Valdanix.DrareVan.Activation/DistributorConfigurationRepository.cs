/*
 * Loads and saves the distributor server URI held by SpDistributorConfiguration. Load returns an
 * empty string when no URI is set; Save writes the model's URL only when it validates, otherwise
 * passes null.
 */
using Valdanix.DrareVan.Activation.NLM;
using Valdanix.DockLicensing;

namespace Valdanix.DrareVan.Activation
{
    public static class DistributorConfigurationRepository
    {
        public static string Load()
        {
            return SpDistributorConfiguration.GetConfig().GetServerUri() ?? string.Empty;
        }

        public static void Save(NLMViewModel model)
        {
            string distributorUrl = model.HasValidDistributorUrl(null) ? model.DistributorUrl : null;
            var config = SpDistributorConfiguration.GetConfig();
            config.UpdateServerUri(distributorUrl);
            config.Save();
        }        
    }
}
