using Ac.Licensing.Models;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Repositories;
using System;

namespace Valdanix.DrareVan.Activation.Services
{
    /// <summary>
    /// Builds the licence request sent to the web service for a licence of the store, with the saved client info.
    /// </summary>
    public class LicenseMapper : IMapper<ILicenseItem, LicenseRequestModel>
    {
        private IRepository<ClientInfoProvider> _clientInfoProvider;

        public LicenseMapper(IRepository<ClientInfoProvider> clientInfoProvider)
        {
            _clientInfoProvider = clientInfoProvider;
        }

        public LicenseRequestModel Map(ILicenseItem from)
        {
            LicenseRequestModel request = new LicenseRequestModel();
            request.ClientData = _clientInfoProvider?.Load()?.ClientInfo;
            try
            {
                if (request.ClientData != null)
                {
                    request.ClientData.ComputerID = Environment.MachineName;
                }
            }
            catch
            {
            }

            request.ActivationKey = from.ActivationKey;
            request.LicenseType = from.LicenseType;
            request.ValidUntil = from.ValidUntil;
            request.IsTrial = from.IsTrial;
            request.IsSubscription = from.IsSubscription;
            request.IsNetworkLicence = from.IsNetworkLicence;
            request.RequestedFeaturesProductGuid = from.ProductGuid;
            if (from.Features != null)
            {
                request.RequestedFeatures.AddRange(from.Features);
            }
            return request;
        }
    }
}
