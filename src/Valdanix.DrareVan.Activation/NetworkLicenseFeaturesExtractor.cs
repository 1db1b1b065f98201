/*
 * Collects feature names from network licenses into a list of feature lists. Extract acquires
 * directly when the configured distributor URL passes HasValidDistributorUrl, and otherwise only
 * if a current checkout already exists. Acquire is passed to the agent as the callback, and each
 * call appends filtered feature sets to the _networkLicenses field. Extract returns that same
 * list, which this class only adds to and never clears. All errors are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdanix.DrareVan.Services.Logger;
using Sp.Agent;
using Sp.Agent.Distributor;

namespace Valdanix.DrareVan.Activation
{
    public class NetworkLicenseFeaturesExtractor
    {
        /// <summary>
        /// One inner list per acquired key set, without the "execute" entry.
        /// </summary>
        private List<List<string>> _networkLicenses = new List<List<string>>();

        public List<List<string>> Extract()
        {
            try
            {
                if (HasValidDistributorUrl())
                {
                    LoggerInternal.WriteLine("MessageId:602b1c1f-e7d5-4237-b957-17c4fa7703a1\nValid Distributor Url scenario ran");
                    SpAgent.Distributed.Acquire(Acquire);
                }
                else
                {
                    LoggerInternal.WriteLine("MessageId:cd85f65f-e1a9-4ceb-b3a8-e42dcfb3f436\nInvalid Distributor Url  scenario ran");
                    ICheckout checkout;
                    if (SpAgent.Distributed.Checkout.TryGetCurrent(out checkout))
                    {
                        SpAgent.Distributed.Acquire(Acquire);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:3542ad7209684d4cba60afadc23ecf5b\nNetwork licenses read error", e);
            }

            return _networkLicenses;
        }

        public bool HasValidDistributorUrl()
        {
            LoggerInternal.WriteLine("MessageId:fb951050-e650-41b4-81c8-ac4e110b17e4\nCheck for Valid Distributor Url");
            try
            {

                var distributorBaseUri = SpAgent.Configuration.DistributorBaseUri;
                var urlAsString = string.Empty;
                // A null configured URI leaves the empty string, which TryCreate rejects.
                if (distributorBaseUri != null)
                {
                    urlAsString = distributorBaseUri.ToString();
                }

                Uri uri;
                if (Uri.TryCreate(urlAsString, UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttp && !uri.IsDefaultPort)
                {
                    LoggerInternal.WriteLine($"MessageId:eb59eb2b-fc40-493d-b0db-3122fd93fe61\nCheck for Valid Distributor Url - uri {uri} is valid");
                    return SpAgent.Distributors.CanConnect(uri);
                }
                LoggerInternal.WriteLine($"MessageId49e30b59-d1b2-47fc-aead-24857ccab682\nCheck for Valid Distributor Url - uri {uri} is not valid");
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:4da70d46701e4ca0abaf4f76416d1b0d\nValid distribution url error", e);
            }
            return false;
        }

        public IEnumerable<string> Acquire(ISet<string>[] availableFeatures)
        {
            try
            {
                LoggerInternal.WriteLine($"MessageId:437170a0-2e91-4a0c-934b-215cce79b0d4\nAcquire network available (Lic Keys sets) count : {availableFeatures?.Length ?? 0}");
                // A null array or a null set throws here or at ToList below; the catch logs it,
                // and any remaining sets are skipped.
                foreach (var featureSet in availableFeatures)
                {
                    LoggerInternal.WriteLine($"MessageId:6afaa358-233e-4815-9188-506d736d109b\nAcquire network features in Key set count : {featureSet?.Count ?? 0}\nNetwork features:\n{string.Join("\n", featureSet?.ToList() ?? new List<string>())}");

                    // Working on a copy keeps the removal from touching the set supplied by the
                    // agent.
                    var clonedFeatureSet = featureSet.ToList().Select(x => x).ToList();
                    // The comparison goes through ToLower, so "Execute" and "EXECUTE" are removed
                    // too.
                    clonedFeatureSet?.RemoveAll(x => x.ToLower() == "execute");

                    // A set that held only "execute" becomes empty and is not recorded.
                    if (clonedFeatureSet?.Count > 0)
                    {
                        _networkLicenses.Add(clonedFeatureSet);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:83edc1e5846e498a99a3f4dfa69736a2\nAcquire network features error", e);
            }

            return new string[0];
        }
    }
}
