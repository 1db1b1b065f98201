using Ac.Licensing.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Models
{
    /// <summary>
    /// A request of the Help and Support form, as posted to the support request web service.
    /// </summary>
    public class SupportRequestModel
    {
        #region Constructors

        public SupportRequestModel(ClientInfoModel clientInfo, string message, string issueType, string application, List<ILicenseItem> activeLicenses)
        {
            ClientInfo = clientInfo;
            Message = message;
            IssueType = issueType;
            Application = application;
            Licenses = activeLicenses?.Select(l => l.ActivationKey).ToList() ?? new List<string>();
        }

        #endregion

        #region Properties

        public ClientInfoModel ClientInfo { get; private set; }
        public string Message { get; private set; }
        public string IssueType { get; private set; }
        public string Application { get; private set; }
        public string RevitVersion { get; set; }

        /// <summary>Activation keys of the user's active licences.</summary>
        public List<string> Licenses { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the request as form data: the field "data" holding the request as JSON.
        /// </summary>
        public string GetRequestFormat()
        {
            return "data=" + Uri.EscapeDataString(JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        #endregion
    }
}
