using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valdanix.DrareVan.Models.DTO
{
    /// <summary>
    /// Describes a product, including its metadata and associated features (apps or child products).
    /// This models the "items" found in the "Products" array of the Appstore source definition.
    /// </summary>
    public class ProductDescription
    {
        /// <summary>
        /// Holds the value exactly as it was assigned. Only the Guid getter normalizes it, so the
        /// stored casing is never seen through the property.
        /// </summary>
        private string _guid;
        
        /// <summary>
        /// Globally unique identifier for this product.
        /// </summary>
        public string Guid
        {
            // Lower-cases on every read, so equality checks against Guid are not affected by the
            // casing in the source data, provided the other side is also lower case. A stored
            // "AbC1" reads back as "abc1". Null stays null instead of throwing. Any serializer
            // that reads this property writes the lower-cased form, so a round trip does not keep
            // the original casing. The conversion uses the current culture.
            get => _guid?.ToLower();
            // Stores the value without normalizing it, so the same text can be assigned repeatedly
            // in any casing. Lower-casing happens only in the getter above.
            set => _guid = value;
        }
        /// <summary>
        /// Type of Item, e.g., "app" or "product". Common usages:
        /// - "app" → instalable app
        /// - "product" → a group or suite that can be installed
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Official name of the product or suite, e.g. "Valrizo VELRIVIA Toolbar".
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Used for checking licenses, e.g. "ACRE", "ASTR", etc.
        /// </summary>
        public string AppShortName { get; set; }
        /// <summary>
        /// Lower-case short name used for checking licenses.
        /// </summary>
        [XmlIgnore]
        public string AppShortNameInternal => AppShortName?.ToLower();
        /// <summary>
        /// A longer description of what this product or suite includes.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// A string version (e.g. "v7.13.0") displayed to users.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// URL pointing to an icon or thumbnail image for display.
        /// </summary>
        public string IconUrl { get; set; }
        /// <summary>
        /// URL to download the installer for this product.
        /// </summary>
        public string InstallerUrl { get; set; }
        /// <summary>
        /// URL where users can buy or request a commercial license (if applicable).
        /// </summary>
        public string BuyAppUrl { get; set; }
        /// <summary>
        /// Link to the “What’s New” changelog for this release (if available).
        /// </summary>
        public string WhatsNewUrl { get; set; }
        /// <summary>
        /// Link to help documentation, user guides, or support resources.
        /// </summary>
        public string HelpUrl { get; set; }
        /// <summary>
        /// Link to this product’s “About” page on the Appstore.
        /// </summary>
        public string AboutProductUrl { get; set; }
        /// <summary>
        /// Holds commercial type of app (paid / free / third party)
        /// </summary>
        public string ProductCommerceType { get; set; }
        /// <summary>
        /// Name of the Revit tab where this tool appears.
        /// </summary>
        public string RevitToolbarTabName { get; set; }
        /// <summary>
        /// Name of the ribbon panel inside the Revit tab.
        /// </summary>
        public string RevitToolbarPanelName { get; set; }
        /// <summary>
        /// ISO-formatted date string when this product was added or last updated.
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// List of references to apps included in this product (GUIDs or short identifiers).
        /// </summary>
        public List<string> Products { get; set; }
        /// <summary>
        /// Holds references (GUIDs or short identifiers) to apps included in this suite.
        /// </summary>
        public List<string> Features { get; set; }
        /// <summary>
        /// List of features or sub-apps that are automatically installed with the suite.
        /// </summary>
        public List<string> InstallByDefault { get; set; }
        /// <summary>
        /// Flags whether this item is a top-level suite (true) or a single app.
        /// </summary>
        public string IsRootProduct { get; set; }
        /// <summary>
        /// Size in megabytes (string) indicating the installer or package size.
        /// </summary>
        public string Size { get; set; }
        /// <summary>
        /// Full changelog text or HTML describing changes made in this version.
        /// </summary>
        public string Changelog { get; set; }
        /// <summary>
        /// URL pointing specifically to this product’s changelog page.
        /// </summary>
        public string ChangeLogUrl { get; set; }
        /// <summary>
        /// A short one-or-two-line blurb describing this product.
        /// </summary>
        public string ShortDescription { get; set; }
        /// <summary>
        /// Code content associated with the product.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Could be full trial or limited trial (in this case tasks, counts etc.)
        /// </summary>
        public string TrialType { get; set; }
        /// <summary>
        /// Hash of the app version, serialized as "hash".
        /// </summary>
        [JsonProperty("hash")]
        public string VersionHash { get; set; }
        /// <summary>
        /// Url for the video which is used for video popups
        /// </summary>
        public string VideoUrl { get; set; }
        /// <summary>
        /// Used for hiding the product from AppStore
        /// </summary>
        public string Hidden { get; set; }

        /// <summary>
        /// Like the other models, this gives only a display label of the name and short name.
        /// Products with the same Name and AppShortName print identically even if their Guid, Type
        /// or Version differ.
        /// </summary>
        public override string ToString()
        {
            // A null Name or AppShortName prints as empty text rather than throwing. The short
            // name is shown as stored, not lower-cased the way AppShortNameInternal is.
            return $"Name - {Name}, AppShortName - {AppShortName}";
        }
    }
}
