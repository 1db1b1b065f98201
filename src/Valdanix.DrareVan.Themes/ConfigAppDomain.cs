using System;

namespace Valdanix.DrareVan.Themes
{
    /// <summary>
    /// Puts the Dock's vendor, metrics consent and language into the Revit AppDomain, where the tools loaded beside the Dock read them.
    /// </summary>
    public static class ConfigAppDomain
    {
        #region Public Methods

        public static void SetDockVendorDomainValue()
        {
            AppDomain.CurrentDomain.SetData("DockVendor", ThemeManager.GetVendorValue());
        }

        public static void SetAllowMetricsDomainValue(bool allowMetrics)
        {
            AppDomain.CurrentDomain.SetData("AllowMetrics", allowMetrics);
        }

        public static void SetDesiredLanguage(string languageTwoLetters)
        {
            AppDomain.CurrentDomain.SetData("DesiredLanguage", languageTwoLetters);
        }

        #endregion Public Methods
    }
}
