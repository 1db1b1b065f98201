/*
 * Reports a completed activation to the server in the background. A request is built from the
 * client info, the machine name, the activation key, the activated license's fields and the active
 * app names. It is posted to the activation report URL, and the method logs whether the reply's
 * success field is 1. SendClientInfo returns at once and every exception inside the task is
 * swallowed, so the caller never learns the outcome.
 */
using Ac.Licensing.Models;
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Activation.Models;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Repositories.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Valdanix.DrareVan.Activation.Services
{
    public class WebRequestService
    {
        public void SendClientInfo(ClientInfoModel clientInfo, string activationKey, ILicenseItem activatedLicense, List<string> currentlyActivatedAppNames)
        {
            // The async lambda makes StartNew return a Task<Task> that is not kept, so the report
            // runs fire-and-forget.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    LicenseRequestModel request = new LicenseRequestModel();
                    request.ClientData = clientInfo;
                    try
                    {
                        // The inner try lets a failing machine-name lookup, or a null clientInfo,
                        // still send the rest of the report.
                        request.ClientData.ComputerID = Environment.MachineName;
                    }
                    catch { }

                    request.ActivationKey = activationKey;

                    // With no license these fields keep their defaults; if a property getter
                    // throws, fields copied before it keep their values and later ones stay unset.
                    if (activatedLicense != null)
                    {
                        try
                        {
                            request.LicenseType = activatedLicense.LicenseType;
                            request.ValidUntil = activatedLicense.ValidUntil;
                            request.IsTrial = activatedLicense.IsTrial;
                            request.IsSubscription = activatedLicense.IsSubscription;
                            request.IsNetworkLicence = activatedLicense.IsNetworkLicence;
                            request.RequestedFeaturesProductGuid = activatedLicense.ProductGuid;
                        }
                        catch { }
                    }
                    // App names are appended only when the list is neither null nor empty.
                    if (!CollectionUtils.IsNullOrEmptyIList(currentlyActivatedAppNames))
                    {
                        request.RequestedFeatures.AddRange(currentlyActivatedAppNames);
                    }
                    HttpRequestServiceProvider webProvider = new HttpRequestServiceProvider();

                    string url = Themes.AppStoreSourceConstants.GetActivationReportUrl();
                    var response = await webProvider.SendClientInfoAndGetResponse(request, url);

                    if (response != null)
                    {
                        // The response is disposed once its body has been read.
                        using (response)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();

                            var jsonResponseModel = JsonConvert.DeserializeObject<LicenseResponceModel>(responseBody);

                            // As in deactivation, the body is parsed from UTF-16 bytes; a parse
                            // failure falls to the outer catch, so nothing is logged.
                            using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(responseBody)))
                            {


                                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(LicenseResponceModel));


                                var responseModel = (LicenseResponceModel)serializer.ReadObject(stream);


                                if (responseModel.success == 1)
                                    LoggerInternal.WriteLine($"InfoId:65715c9d-4f45-4121-a71c-205e869abf13\nActivation request sent");
                                else
                                    LoggerInternal.WriteLine($"InfoId:12cf7ac5-c27a-46d9-9011-3b1e8c716dd2\nActivation request sent error");
                            }
                        }
                    }
                }
                catch { }
            });
        }
    }
}
