// Stand-in for the Software Potential licensing agent (Sp.Agent) and its activation and licence servers.
// Only the members the Dock's code calls, written from those calls. It always refuses: online activation
// and licence install throw the agent's activation exception, the licence store holds no licence, and no
// licence distributor is ever reached (see Distributor.cs). Only the form of a key is checked for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Sp.Agent.Activation;
using Sp.Agent.Distributor;

namespace Sp.Agent
{
    public static class SpAgent
    {
        public static ProductContext Product { get; } = new ProductContext();

        public static Sp.Agent.Configuration.AgentConfiguration Configuration { get; } = new Sp.Agent.Configuration.AgentConfiguration();

        public static DistributorsContext Distributors { get; } = new DistributorsContext();

        public static DistributedContext Distributed { get; } = new DistributedContext();
    }

    public class ProductContext
    {
        // The product this agent was generated for (the add-in's SpProduct).
        public string ProductName => "TOOLS 4 BIM";

        public string ProductVersion => "2024";

        public ProductActivation Activation { get; } = new ProductActivation();

        public LicenseStores Stores { get; } = new LicenseStores();

        public ProductLicenses Licenses { get; } = new ProductLicenses();
    }

    public class ProductActivation
    {
        // Five groups of five letters or digits joined by dashes: 29 characters.
        private static readonly Regex _keyFormat = new Regex("^[A-Za-z0-9]{5}(-[A-Za-z0-9]{5}){4}$");

        public bool IsWellFormedKey(string activationKey)
        {
            return activationKey != null && _keyFormat.IsMatch(activationKey);
        }

        public async Task OnlineActivateAsync(string activationKey)
        {
            await Task.Yield();
            if (!IsWellFormedKey(activationKey))
            {
                throw new ActivationKeyException("The activation key is not well formed.");
            }

            throw new ActivationServerException("The activation server refused the key: no activation server is available to this licensing stand-in.");
        }
    }

    public class LicenseStores
    {
        public void Install(byte[] license)
        {
            throw new ActivationException("The licence was not installed: this licensing stand-in accepts no licence.");
        }

        public void Delete(string activationKey)
        {
            // The store holds no licence, so there is nothing to delete.
        }
    }

    public class ProductLicenses
    {
        public IEnumerable<ILicense> Valid()
        {
            return Enumerable.Empty<ILicense>();
        }

        public IEnumerable<ILicense> All()
        {
            return Enumerable.Empty<ILicense>();
        }

        public IEnumerable<ILicense> DueForRenewalNow()
        {
            return Enumerable.Empty<ILicense>();
        }
    }

    public interface ILicense
    {
        string ActivationKey { get; }
        IDictionary<string, string> Tags { get; }
        DateTime ValidUntil { get; }
        bool IsEvaluation { get; }
        ILicenseAdvanced Advanced { get; }
    }

    public interface ILicenseAdvanced
    {
        bool IsSubscription { get; }
        IEnumerable<ILicenseFeature> AllFeatures();
    }

    public interface ILicenseFeature
    {
        string Key { get; }
    }
}

namespace Sp.Agent.Configuration
{
    public class AgentConfiguration
    {
        public Uri DistributorBaseUri { get; set; }

        public void VerifyStoresInitialized()
        {
            // The stand-in's store is always there (and empty).
        }

        public void InitializeSharedLicenseStorage()
        {
        }
    }
}

namespace Sp.Agent.Activation
{
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public class ActivationKeyException : ActivationException
    {
        public ActivationKeyException(string message) : base(message)
        {
        }
    }

    public class ActivationServerException : ActivationException
    {
        public ActivationServerException(string message) : base(message)
        {
        }
    }

    public class ProductIdMismatchActivationServerException : ActivationServerException
    {
        public ProductIdMismatchActivationServerException(string message) : base(message)
        {
        }
    }
}
