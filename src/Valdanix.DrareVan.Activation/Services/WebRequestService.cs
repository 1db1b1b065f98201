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
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    LicenseRequestModel tr = new LicenseRequestModel();
                    tr.ClientData = clientInfo;
                    try
                    {
                        tr.ClientData.ComputerID = Environment.MachineName;
                    }
                    catch { }

                    tr.ActivationKey = activationKey;

                    if (activatedLicense != null)
                    {
                        try
                        {
                            tr.LicenseType = activatedLicense.LicenseType;
                            tr.ValidUntil = activatedLicense.ValidUntil;
                            tr.IsTrial = activatedLicense.IsTrial;
                            tr.IsSubscription = activatedLicense.IsSubscription;
                            tr.IsNetworkLicence = activatedLicense.IsNetworkLicence;
                            tr.RequestedFeaturesProductGuid = activatedLicense.ProductGuid;
                        }
                        catch { }
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(currentlyActivatedAppNames))
                    {
                        tr.RequestedFeatures.AddRange(currentlyActivatedAppNames);
                    }
                    HttpRequestServiceProvider ss = new HttpRequestServiceProvider();

                    string url = Themes.AppStoreSourceConstants.GetActivationReportUrl();
                    var response = await ss.SendClientInfoAndGetResponse(tr, url);

                    if (response != null)
                    {
                        using (response)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();

                            var vv = JsonConvert.DeserializeObject<LicenseResponceModel>(responseBody);

                            using (MemoryStream stream1 = new MemoryStream(Encoding.Unicode.GetBytes(responseBody)))
                            {


                                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(LicenseResponceModel));


                                var xx = (LicenseResponceModel)ser.ReadObject(stream1);


                                if (xx.success == 1)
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
