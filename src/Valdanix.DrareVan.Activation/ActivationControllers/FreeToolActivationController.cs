/*
 * Registers a free tool. It takes the short names of the pack's features and builds a license item
 * with no expiry that is not a trial, subscription or network license. It then sends both, with
 * the client info and the "Free" label, to WebRequestService.SendClientInfo.
 */
using Valdanix.DrareVan.Activation.Services;
using Valdanix.DrareVan.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Activation.ActivationControllers
{
    public class FreeToolActivationController
    {
        public void ExecuteFreeToolActivation(ProductModel packToBeActivated, string packToBeActivatedGuid, ClientInfoModel clientInfo)
        {

            var featureIds = new List<string>();
            // Throws if packToBeActivated or its Features is null, before any request is sent.
            featureIds.AddRange(packToBeActivated.Features.Select(s => s.AppShortName).ToList());           

            var toolLicenseItemModel = new LicenseItemModel();
            // DateTime.MaxValue is the latest date DateTime can hold, so the license has no
            // practical end.
            toolLicenseItemModel.ValidUntil = DateTime.MaxValue;
            toolLicenseItemModel.IsTrial = false;
            toolLicenseItemModel.IsSubscription = false;
            toolLicenseItemModel.IsNetworkLicence = false;
            toolLicenseItemModel.ProductName = packToBeActivated.Name;
            // The GUID comes from the separate argument, not from packToBeActivated.
            toolLicenseItemModel.ProductGuid = packToBeActivatedGuid;

            var webRequsetService = new WebRequestService();
            webRequsetService.SendClientInfo(clientInfo, "Free", toolLicenseItemModel, featureIds);
        }
    }
}
