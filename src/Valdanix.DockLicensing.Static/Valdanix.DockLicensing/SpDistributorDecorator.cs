/*
 * Static entry points over the SpAgent distributor API: connection probes, discovery of the
 * feature sets a distributor offers, and listing, acquiring and relinquishing checkouts. Checkout
 * and lease methods without the NonProxy suffix only forward to their NonProxy twins. Every method
 * from GetAvailableFeatures onward wraps any failure in a DockLicensingException with the same
 * message, keeping the real cause as the inner exception. CanConnect and GetServiceVersion have no
 * such wrapping, so their exceptions reach callers unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Win32;
using Ac.Licensing.Models;
using Sp.Agent;
using Sp.Agent.Configuration;
using Sp.Agent.Distributor;

namespace Valdanix.DockLicensing
{
    public static class SpDistributorDecorator
    {
        private class BaseResponse
        {
        }

        private class CanConnectResponse
        {
            public bool CanConnect { get; set; }
        }

        private class DistributorServiceVersionResponse
        {
            public string ServiceVersion { get; set; }
        }

        private class AcquireFeaturesResponse
        {
            public List<ISet<string>> FeatureSets { get; set; }
        }

        private class AvailableCheckoutsResponse
        {
            public List<AvailableCheckoutDetails> Checkouts { get; set; }
        }

        private class CurrentCheckoutResponse
        {
            public CurrentCheckoutDetails CurrentCheckout { get; set; }
        }

        public static bool CanConnect(Uri uri)
        {
            return SpAgent.Distributors.CanConnect(uri);
        }

        public static string GetServiceVersion(Uri uri)
        {
            return SpAgent.Distributors.ServiceVersion(uri);
        }

        /// <summary>
        /// Alias of GetAvailableFeatures, with the same result and exceptions.
        /// </summary>
        public static List<ISet<string>> GetFeatureSets()
        {
            return GetAvailableFeatures();
        }

        public static List<ISet<string>> GetAvailableFeatures()
        {
            try
            {
                var featureSets = new List<ISet<string>>();
                // Acquire passes the offered feature sets to this selector, which records them and
                // selects nothing by returning an empty array; an empty offer adds nothing,
                // leaving the result empty.
                Func<ISet<string>[], IEnumerable<string>> f = sets =>
                {
                    if (sets.Length != 0)
                    {
                        featureSets.AddRange(sets);
                    }
                    return Array.Empty<string>();
                };
                SpAgent.Distributed.Acquire(f);

                // Both spellings are removed from every set in place, and Remove on a set without
                // them changes nothing; for example {"Execute","Draw"} becomes {"Draw"}.
                featureSets.ForEach(x =>
                {
                    x.Remove("Execute");
                    x.Remove("execute");
                });
                return featureSets;
            }
            catch (Exception e)
            {
                throw new DockLicensingException("Licensing proxy error.", e);
            }
        }

        public static List<AvailableCheckoutDetails> GetAvailableCheckouts()
        {
            return GetAvailableCheckoutsNonProxy();
        }

        public static List<AvailableCheckoutDetails> GetAvailableCheckoutsNonProxy()
        {
            try
            {
                // ToList materialises the list inside the try, so errors raised while enumerating
                // are wrapped too.
                return SpAgent.Distributed.Checkout.AvailableNow().Select(x => new AvailableCheckoutDetails()
                {
                    Id = x.Id,
                    AvailableUntil = x.AvailableUntil,
                }).ToList();
            }
            catch (Exception e)
            {
                throw new DockLicensingException("Licensing proxy error.", e);
            }
        }

        public static CurrentCheckoutDetails GetCurrentCheckout()
        {
            return GetCurrentCheckoutNonProxy();
        }

        public static CurrentCheckoutDetails GetCurrentCheckoutNonProxy()
        {
            try
            {
                // The bool result is ignored; a null out value is what makes this method return
                // null when no checkout is held.
                SpAgent.Distributed.Checkout.TryGetCurrent(out var checkoutDetails);
                var result = checkoutDetails == null
                    ? null
                    : new CurrentCheckoutDetails
                    {
                        Features = checkoutDetails.Features,
                        ValidUntil = checkoutDetails.ValidUntil
                    };
                return result;
            }
            catch (Exception e)
            {
                throw new DockLicensingException("Licensing proxy error.", e);
            }
        }

        public static void AcquireCheckout(string checkoutId, DateTime until)
        {
            // The date is formatted with the invariant general pattern and parsed back, which
            // drops fractional seconds and the DateTime kind; 10:15:30.750 arrives as 10:15:30.
            AcquireCheckoutNonProxy(checkoutId, until.ToString(CultureInfo.InvariantCulture));
        }

        public static void AcquireCheckoutNonProxy(string checkoutId, string until)
        {
            try
            {
                // Only checkouts offered right now are searched, so an id that was listed earlier
                // is rejected once it is no longer offered.
                var checkout = SpAgent.Distributed.Checkout.AvailableNow().FirstOrDefault(x => x.Id == checkoutId);
                if (checkout == null)
                {
                    // Raised inside the try, this is caught below and reaches callers as the inner
                    // exception of a DockLicensingException.
                    throw new Exception($"Checkout {checkoutId} is not available.");
                }

                checkout.Acquire(DateTime.Parse(until, CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                throw new DockLicensingException("Licensing proxy error.", e);
            }
        }

        public static void RelinquishCheckout()
        {
            RelinquishCheckoutNonProxy();
        }

        public static void RelinquishCheckoutNonProxy()
        {
            try
            {
                // Does nothing when no checkout is currently held.
                if (SpAgent.Distributed.Checkout.TryGetCurrent(out var checkout))
                {
                    checkout.Relinquish();
                }
            }
            catch (Exception e)
            {
                throw new DockLicensingException("Licensing proxy error.", e);
            }
        }

        public static void ReleaseLeases()
        {
            ReleaseLeasesNonProxy();
        }

        public static void ReleaseLeasesNonProxy()
        {
            try
            {
                // The selector picks no features from whatever is offered, the same call
                // GetAvailableFeatures makes with its collecting selector.
                SpAgent.Distributed.Acquire(_ => Array.Empty<string>());
            }
            catch (Exception e)
            {
                throw new DockLicensingException("Licensing proxy error.", e);
            }
        }

        /// <summary>
        /// Performs a blocking GET on uri, resolved against the localhost base address; HTTP
        /// errors, timeouts and JSON failures all surface as DockLicensingException.
        /// </summary>
        private static T MakeRequest<T>(string uri)
        {
            T result;
            try
            {
                using var client = GetHttpClient();
                using var message = client.GetAsync(uri).Result;
                // A non-success status throws here, before the body is read.
                message.EnsureSuccessStatusCode();
                result = message.Content.ReadFromJsonAsync<T>().Result;
            }
            catch (Exception e)
            {
                throw new DockLicensingException("Licensing proxy error.", e);
            }

            return result;
        }

        private static HttpClient GetHttpClient()
        {
            // A new client is made for each request and disposed by the caller's using block; the
            // five-second timeout bounds each call.
            return new HttpClient(new HttpClientHandler())
            {
                BaseAddress = new Uri("http://localhost"),
                Timeout = TimeSpan.FromSeconds(5)
            };
        }
    }
}
