/*
 * Reads and claims licence features from a network licence distributor. Extract first checks
 * whether the configured server address is usable and reachable, then fetches feature sets, or
 * fetches them anyway when a checkout is already held. FindMatchingCheckout picks an available
 * checkout whose identifier covers the requested features, and CheckoutAcquireUntil claims one by
 * identifier, showing distributor errors in message boxes.
 */
using Sp.Agent.Distributor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Valdanix.DockLicensing;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Valdanix.DrareVan.Activation
{
    public class NetworkLicenseFeaturesProvider
    {
        /// <summary>
        /// Returns an empty list when no fetch happens or any call throws, because the list is
        /// replaced only after a fetch succeeds.
        /// </summary>
        public List<ISet<string>> Extract()
        {
            var licenseFeatureSets = new List<ISet<string>>();
            try
            {
                if (HasValidDistributorUrl())
                {
                    LoggerInternal.WriteLine("MessageId:602b1c1f-e7d5-4237-b957-17c4fa7703a1\nValid Distributor Url scenario ran");
                    licenseFeatureSets = SpDistributorDecorator.GetFeatureSets();
                }
                else
                {
                    LoggerInternal.WriteLine("MessageId:cd85f65f-e1a9-4ceb-b3a8-e42dcfb3f436\nInvalid Distributor Url  scenario ran");

                    // Without a reachable distributor, feature sets are still read when a current
                    // checkout exists.
                    if (SpDistributorDecorator.GetCurrentCheckout() != null)
                    {
                        licenseFeatureSets = SpDistributorDecorator.GetFeatureSets();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:3542ad7209684d4cba60afadc23ecf5b\nNetwork licenses read error", ex, EventLogEntryType.Error);
            }
            return licenseFeatureSets;
        }

        private bool HasValidDistributorUrl()
        {
            LoggerInternal.WriteLine("MessageId:fb951050-e650-41b4-81c8-ac4e110b17e4\nCheck for Valid Distributor Url");
            try
            {
                // A missing URI becomes an empty string, which TryCreate rejects, so an
                // unconfigured server counts as invalid.
                var serverUri = SpDistributorConfiguration.GetConfig(null).GetServerUri();
                string serverUriString = string.Empty;
                if (serverUri != null)
                {
                    serverUriString = serverUri;
                }
                if (!Uri.TryCreate(serverUriString, UriKind.Absolute, out Uri myUri) || !(myUri.Scheme == Uri.UriSchemeHttp) || myUri.IsDefaultPort)
                {
                    LoggerInternal.WriteLine($"MessageId49e30b59-d1b2-47fc-aead-24857ccab682\nCheck for Valid Distributor Url - uri {myUri} is not valid");
                    return false;
                }

                LoggerInternal.WriteLine($"MessageId:eb59eb2b-fc40-493d-b0db-3122fd93fe61\nCheck for Valid Distributor Url - uri {myUri} is valid");
                // A well-formed address is still reported invalid unless a connection succeeds.
                return SpDistributorDecorator.CanConnect(myUri);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:4da70d46701e4ca0abaf4f76416d1b0d\nValid distribution url error", ex, EventLogEntryType.Error);
            }
            return false;
        }

        public AvailableCheckoutDetails FindMatchingCheckout(List<string> features)
        {
            var checkouts = SpDistributorDecorator.GetAvailableCheckouts();
            // Keys are new objects holding only AvailableUntil and Id. Values are the Id split on
            // ',' and ':' with every "Execute" entry removed, e.g. "A,B:Execute" gives [A, B].
            Dictionary<AvailableCheckoutDetails, List<string>> checkoutFeatures = new Dictionary<AvailableCheckoutDetails, List<string>>();
            foreach (var checkout in checkouts)
            {
                List<string> checkoutFeature = checkout.Id.Split(',', ':').ToList();
                checkoutFeature.RemoveAll(s => s == "Execute");
                checkoutFeatures.Add(new AvailableCheckoutDetails { AvailableUntil = checkout.AvailableUntil, Id = checkout.Id }, checkoutFeature);
            }

            AvailableCheckoutDetails chosenCheckout = null;
            // This pass needs a checkout whose features include every requested one. The loop
            // never breaks, so the last match in enumeration order wins, and an empty request
            // matches every checkout.
            foreach (KeyValuePair<AvailableCheckoutDetails, List<string>> pair in checkoutFeatures)
            {
                if (features.All(v => pair.Value.Any(a => a == v)))
                {
                    chosenCheckout = new AvailableCheckoutDetails { AvailableUntil = pair.Key.AvailableUntil, Id = pair.Key.Id };
                }
            }

            // For multi-feature requests only, this fallback accepts a checkout with at least two
            // features, all of them requested, e.g. [A, B] for a request of [A, B, C]. It never
            // chooses a single-feature checkout, and null is returned when nothing matches.
            if (chosenCheckout == null && features.Count > 1)
            {
                foreach (var checkoutFeature in checkoutFeatures)
                {
                    if (checkoutFeature.Value.Count > 1)
                    {
                        if (checkoutFeature.Value.All(v => features.Any(f => f == v)))
                        {
                            chosenCheckout = new AvailableCheckoutDetails { AvailableUntil = checkoutFeature.Key.AvailableUntil, Id = checkoutFeature.Key.Id };
                        }
                    }
                }
            }
            return chosenCheckout;
        }

        public void CheckoutAcquireUntil(string checkoutId, DateTime until)
        {
            // Every failure is logged and shown in a modal message box instead of being rethrown.
            // The method therefore returns normally in all cases and must run where a dialog can
            // be shown.
            try
            {
                // An id that is no longer listed as available is skipped silently, with no
                // message.
                var availableCheckout = SpDistributorDecorator.GetAvailableCheckouts().FirstOrDefault(c => c.Id == checkoutId);
                if (availableCheckout != null)
                {
                    SpDistributorDecorator.AcquireCheckout(checkoutId, until);
                }
            }
            catch (NoLongerAvailableException ex)
            {
                LoggerInternal.WriteLine("ErrId:365fc496be7a4614b483eadafc091e48\nUnexpected error occurred", ex, EventLogEntryType.Error);
                MessageBox.Show("The requested checkout is no longer available. Please refresh the list above and select another available chekcout.");
            }
            catch (DistributorRequestException ex)
            {
                LoggerInternal.WriteLine("ErrId:9246e989dcef42a29f96b8d66e7ef370\nUnexpected error occurred", ex, EventLogEntryType.Error);
                MessageBox.Show("There has been an issue contacting your licence server. Please try again. If the problem persists, please contact your system administrator.");
            }
            catch (DistributorIntegrityException ex)
            {
                LoggerInternal.WriteLine("ErrId:a681b267e9d144b2bf0794bc714946de\nUnexpected error occurred", ex, EventLogEntryType.Error);
                MessageBox.Show("We have detected an integrity issue with your licence server. Please contact your system administartor.");
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:456120270e63444b990ff1772327b574\nUnexpected error occurred", ex, EventLogEntryType.Error);
                MessageBox.Show("Error: " + ex.Message);
            }
        }
    }
}
