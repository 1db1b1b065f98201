namespace Valdanix.DrareVan.Themes
{
    /// <summary>
    /// Addresses of the vendor's web services, built on the "WebServicesUrl" and "LicensingServicesUrl" settings (see <see cref="ThemeManager"/>).
    /// </summary>
    public static class AppStoreSourceConstants
    {
        #region Public Methods

        public static string GetAppStoreSourceUrl()
        {
            return GetWebServicesUrl("public/appstore");
        }

        public static string GetIntroUrl()
        {
            return GetWebServicesUrl("public/welcome");
        }

        public static string GetLicenseAgreementUrl()
        {
            return GetWebServicesUrl("public/agreement");
        }

        /// <summary>
        /// Callers append "codes[]=CODE&amp;" for each licence code and then "cid=MACHINE".
        /// </summary>
        public static string GetMaintenanceDatesUrl()
        {
            return GetWebServicesUrl("public/maintenance?");
        }

        public static string GetNewsfeedUrl()
        {
            return GetWebServicesUrl("public/newsfeed");
        }

        public static string GetProductGuidMapUrl()
        {
            return GetWebServicesUrl("public/guidmap");
        }

        public static string GetTrialsUrl()
        {
            return GetWebServicesUrl("public/trials");
        }

        public static string GetActivationReportUrl()
        {
            return GetServicesUrl("LicensingServicesUrl", "public/trials/activation");
        }

        public static string GetDeactivationUrl()
        {
            return GetServicesUrl("LicensingServicesUrl", "public/trials/deactivation");
        }

        public static string GetContactUsEmail()
        {
            return ThemeManager.GetValue("ContactUsEmail");
        }

        #endregion Public Methods

        #region Internal Methods

        internal static string GetWebServicesUrl(string path)
        {
            return GetServicesUrl("WebServicesUrl", path);
        }

        private static string GetServicesUrl(string settingKey, string path)
        {
            return (ThemeManager.GetValue(settingKey) ?? string.Empty).TrimEnd('/') + "/" + path;
        }

        #endregion Internal Methods
    }
}
