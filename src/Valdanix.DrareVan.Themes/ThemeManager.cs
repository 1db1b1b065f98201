using System;
using System.Linq;
using System.Xml.Linq;

namespace Valdanix.DrareVan.Themes
{
    /// <summary>
    /// Vendor values of this Dock build. They are read from the settings shipped beside this assembly
    /// (Valdanix.DrareVan.Themes.dll.config, appSettings), so a vendor build or a run changes them there, not in code.
    /// </summary>
    public static class ThemeManager
    {
        #region Themes

        public static readonly Theme ZALTEZA = new Theme("ZALTEZA");
        public static readonly Theme IxsatoUS = new Theme("IxsatoUS");
        public static readonly Theme IxsatoUk = new Theme("IxsatoUk");
        public static readonly Theme IxsatoAu = new Theme("IxsatoAu");
        public static readonly Theme IxsatoIn = new Theme("IxsatoIn");

        #endregion Themes

        #region Public Properties

        /// <summary>
        /// The theme named by the "Theme" setting.
        /// </summary>
        public static Theme SelectedTheme
        {
            get
            {
                var name = GetValue("Theme") ?? string.Empty;
                return new[] { ZALTEZA, IxsatoUS, IxsatoUk, IxsatoAu, IxsatoIn }
                    .FirstOrDefault(theme => string.Equals(theme.Name, name, StringComparison.OrdinalIgnoreCase)) ?? new Theme(name);
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns the setting of the given key, or null when the settings do not hold it.
        /// </summary>
        public static string GetValue(string key)
        {
            try
            {
                var settings = XDocument.Load(typeof(ThemeManager).Assembly.Location + ".config").Root?.Element("appSettings");
                return (string)settings?.Elements("add").LastOrDefault(setting => (string)setting.Attribute("key") == key)?.Attribute("value");
            }
            catch
            {
                // no settings: no value
            }

            return null;
        }

        public static string GetVendorValue()
        {
            return GetValue("Vendor");
        }

        public static string GetVendorLogo()
        {
            return GetValue("VendorLogo");
        }

        public static string GetSupportRequestUrl()
        {
            return AppStoreSourceConstants.GetWebServicesUrl("public/support");
        }

        #endregion Public Methods
    }

    public class Theme
    {
        public Theme(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
