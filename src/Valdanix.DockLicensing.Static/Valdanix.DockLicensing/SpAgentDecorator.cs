/*
 * Thin static pass-throughs to the SpAgent product API for activation, store setup and license
 * storage, plus three queries that turn agent licenses into SpLicenseItem values. The queries
 * differ only in which license set they read: due for renewal, valid, or all. Each copies the same
 * fields and takes product name and version from the product rather than from the license. Because
 * they return LINQ Select results, each item is built only when the caller enumerates, and
 * enumerating twice builds fresh items again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ac.Licensing.Models;
using Sp.Agent;
using Sp.Agent.Distributor;

namespace Valdanix.DockLicensing
{
    public static class SpAgentDecorator
    {
        public static async Task ActivateLicense(string activationKey)
        {
            // Activation goes online with the given key; nothing here catches failures, so agent
            // exceptions reach the caller as thrown.
            await SpAgent.Product.Activation.OnlineActivateAsync(activationKey);
        }

        public static void VerifyStoresInitialized()
        {
            SpAgent.Configuration.VerifyStoresInitialized();
        }

        public static void InitializeSharedLicenseStorage()
        {
            SpAgent.Configuration.InitializeSharedLicenseStorage();
        }

        public static bool IsWellFormedKey(string key)
        {
            return SpAgent.Product.Activation.IsWellFormedKey(key);
        }

        public static void DeleteLicenseKey(string key)
        {
            SpAgent.Product.Stores.Delete(key);
        }

        /// <summary>
        /// Installs a license handed over as raw bytes, with no activation key involved.
        /// </summary>
        public static void InstallLicenseManually(byte[] licenseBlob)
        {
            SpAgent.Product.Stores.Install(licenseBlob);
        }

        public static int GetLicenseCount()
        {
            // Counts the same Valid() set that GetValidLicenses maps, so the count matches that
            // sequence's length when both read the same store state.
            return SpAgent.Product.Licenses.Valid().Count();
        }

        public static IEnumerable<ILicenseItem> GetDueForRenewalLicenses()
        {
            // The product is read once, so every item gets its name and version from this one
            // object.
            var product = SpAgent.Product;

            // The license set is fetched now, but the mapping runs lazily on enumeration; Features
            // is itself a lazy projection of feature keys, evaluated whenever it is read.
            return product.Licenses.DueForRenewalNow().Select(x => new SpLicenseItem
            {
                ActivationKey = x.ActivationKey,
                Tags = x.Tags,
                ValidUntil = x.ValidUntil,
                IsTrial = x.IsEvaluation,
                IsSubscription = x.Advanced.IsSubscription,
                Features = x.Advanced.AllFeatures().Select(f => f.Key),
                ProductName = product.ProductName,
                ProductVersion = product.ProductVersion
            });
        }

        public static IEnumerable<ILicenseItem> GetValidLicenses()
        {
            var product = SpAgent.Product;
            // Same projection as GetDueForRenewalLicenses; only the source set differs.
            return product.Licenses.Valid().Select(x => new SpLicenseItem
            {
                ActivationKey = x.ActivationKey,
                Tags = x.Tags,
                ValidUntil = x.ValidUntil,
                IsTrial = x.IsEvaluation,
                IsSubscription = x.Advanced.IsSubscription,
                Features = x.Advanced.AllFeatures().Select(f => f.Key),
                ProductName = product.ProductName,
                ProductVersion = product.ProductVersion
            });
        }

        public static IEnumerable<ILicenseItem> GetAllLicenses()
        {
            var product = SpAgent.Product;
            // All() includes licenses that Valid() would leave out, so items here may carry a past
            // ValidUntil.
            return product.Licenses.All().Select(x => new SpLicenseItem
            {
                ActivationKey = x.ActivationKey,
                Tags = x.Tags,
                ValidUntil = x.ValidUntil,
                IsTrial = x.IsEvaluation,
                IsSubscription = x.Advanced.IsSubscription,
                Features = x.Advanced.AllFeatures().Select(f => f.Key),
                ProductName = product.ProductName,
                ProductVersion = product.ProductVersion
            });
        }
    }
}
