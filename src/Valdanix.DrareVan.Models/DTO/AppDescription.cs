using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valdanix.DrareVan.Models.DTO
{
    /// <summary>
    /// Describes an Appstore application's metadata, including identifiers,
    /// descriptions, version info, download URLs, icons, and commercial availability.
    /// </summary>
    public class AppDescription
    {
        /// <summary>
        /// A unique identifier for the application.
        /// </summary>
        [XmlAttribute]
        public string AppGUID { get; set; }
        /// <summary>
        /// The official name of the application.
        /// </summary>
        [XmlAttribute]
        public string AppName { get; set; }
        /// <summary>
        /// Short name or alias for the application.
        /// </summary>
        public string AppShortName { get; set; }
        /// <summary>
        /// Lower-case short name of the application.
        /// </summary>
        [XmlIgnore]
        public string AppShortNameInternal => AppShortName?.ToLower();
        /// <summary>
        /// Status information (e.g., In Preparation).
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Revit ribbon tab information.
        /// </summary>
        public string RevitRibbon { get; set; }
        /// <summary>
        /// Current version string of the app.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Publish or update date.
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// The minimum supported or tested version of Revit.
        /// </summary>
        public string RevitVersion { get; set; }
        /// <summary>
        /// URL to this app's About page.
        /// </summary>
        public string AboutProductUrl { get; set; }
        /// <summary>
        /// URL to download the installer for this app.
        /// </summary>
        public string InstallerUrl { get; set; }
        /// <summary>
        /// URL where users can purchase or request a commercial license.
        /// </summary>
        public string BuyAppUrl { get; set; }
        /// <summary>
        /// URL listing the changes in the latest version (What’s New).
        /// </summary>
        public string WhatsNewUrl { get; set; }
        /// <summary>
        /// URL to documentation or help resources.
        /// </summary>
        public string HelpUrl { get; set; }
        /// <summary>
        /// URL to the icon or logo used to represent the app.
        /// </summary>
        public string IconUrl { get; set; }
        /// <summary>
        /// Update package size, typically in MB.
        /// </summary>
        public double UpdateSize { get; set; }
        /// <summary>
        /// Short summary of what's included or changed in the update.
        /// </summary>
        public string UpdateShortDescription { get; set; }
        /// <summary>
        /// Tag or group identifying which Revit Tools category this app belongs to.
        /// </summary>
        public string ToolGroup { get; set; }
        /// <summary>
        /// Indicates if the app is licensed commercially (e.g., commercial, free-trial, etc.).
        /// </summary>
        public string AppCommerceType { get; set; }
        /// <summary>
        /// Name of the ribbon panel where the Revit tool command will appear.
        /// </summary>
        public string RevitToolbarPanelName { get; set; }
        /// <summary>
        /// Name of the Revit tab containing the tool.
        /// </summary>
        public string RevitToolbarTabName { get; set; }

        /// <summary>
        /// Gives a readable one-line label for logs and debugger views. Only the name and short
        /// name are included, so two descriptions that differ elsewhere, such as Version or
        /// InstallerUrl, print the same. Its output should not be used as an identity or equality
        /// key; AppGUID is the field meant to identify an app.
        /// </summary>
        public override string ToString()
        {
            // String interpolation renders a null property as an empty string, so this never
            // throws. AppName "Foo" with a null AppShortName gives "Name - Foo, AppShortName - ".
            // The short name is printed exactly as stored, not in the lower-cased
            // AppShortNameInternal form.
            return $"Name - {AppName}, AppShortName - {AppShortName}";
        }

        /// <summary>
        /// Additional freeform tags or categories for the app.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();
        /// <summary>
        /// Optional detailed description of the app.
        /// </summary>
        public string Description { get; set; } = "";
    }
}
