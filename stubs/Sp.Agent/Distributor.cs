// Stand-in for the Software Potential licence distributor (network licence server) as the agent sees it.
// Only the members the Dock's code calls. No distributor is ever reached: CanConnect is false, asking the
// server anything throws DistributorRequestException, and there is never a current checkout.
using System;
using System.Collections.Generic;
using Sp.Agent.Distributor;

namespace Sp.Agent
{
    public class DistributorsContext
    {
        public bool CanConnect(Uri baseUri)
        {
            return false;
        }

        public string ServiceVersion(Uri baseUri)
        {
            throw NotReached(baseUri);
        }

        internal static DistributorRequestException NotReached(Uri baseUri)
        {
            return new DistributorRequestException($"Could not connect to the licence distributor {baseUri}.");
        }
    }

    public class DistributedContext
    {
        public DistributedCheckouts Checkout { get; } = new DistributedCheckouts();

        /// <summary>
        /// Leases from the distributor the features that <paramref name="chooseFeatures"/> picks among the feature sets it offers.
        /// </summary>
        public void Acquire(Func<ISet<string>[], IEnumerable<string>> chooseFeatures)
        {
            throw DistributorsContext.NotReached(SpAgent.Configuration.DistributorBaseUri);
        }
    }

    public class DistributedCheckouts
    {
        public IEnumerable<IAvailableCheckout> AvailableNow()
        {
            throw DistributorsContext.NotReached(SpAgent.Configuration.DistributorBaseUri);
        }

        public bool TryGetCurrent(out ICheckout checkout)
        {
            checkout = null;
            return false;
        }
    }
}

namespace Sp.Agent.Distributor
{
    public interface ICheckout
    {
        ISet<string> Features { get; }
        DateTime ValidUntil { get; }
        void Relinquish();
    }

    public interface IAvailableCheckout
    {
        string Id { get; }
        DateTime AvailableUntil { get; }
        void Acquire(DateTime until);
    }

    public class DistributorRequestException : Exception
    {
        public DistributorRequestException(string message) : base(message)
        {
        }
    }

    public class NoLongerAvailableException : Exception
    {
    }

    public class DistributorIntegrityException : Exception
    {
    }
}
