using System.Xml.Serialization;

namespace Valdanix.DrareVan.Models.DTO
{
    /// <summary>
    /// Represents a Dock object containing metadata and update information for a specific Revit application.
    /// </summary>
    public class DockModel
    {
        /// <summary>
        /// Specifies the target Revit version this Dock object is intended for.
        /// </summary>
        [XmlAttribute]
        public string RevitVersion { get; set; }
        /// <summary>
        /// Globally unique identifier for the Dock application.
        /// </summary>
        [XmlAttribute]
        public string AppGUID { get; set; }
        /// <summary>
        /// Current version of the Dock application.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Indicates the version status of the Dock (e.g., Latest).
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// URL to download the latest Dock installer.
        /// </summary>
        public string InstallerUrl { get; set; }
        /// <summary>
        /// Short summary describing the Dock.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Timestamp of last update or deployment.
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// Flag indicating if the update is mandatory.
        /// </summary>
        public string IsCriticalUpdate { get; set; }
        /// <summary>
        /// Message shown to user when a critical update is available.
        /// </summary>
        public string CriticalUpdateMessage { get; set; }
        /// <summary>
        /// Size of the Dock installer in megabytes.
        /// </summary>
        public string Size { get; set; }
        /// <summary>
        /// Official name of the Dock application.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Icon representing the Dock (e.g., for UI elements).
        /// </summary>
        public string IconUrl { get; set; }
        /// <summary>
        /// Changelog including release notes or features.
        /// </summary>
        public string Changelog { get; set; }
        
        /// <summary>
        /// Labels a Dock entry by target Revit version and Dock version only. Entries that share
        /// both values print identically even if their AppGUID or installer differs.
        /// </summary>
        public override string ToString()
        {
            // Null values print as empty text. RevitVersion "2024" with Version "1.2" gives "Revit
            // - 2024, Version - 1.2".
            return $"Revit - {RevitVersion}, Version - {Version}";
        }
    }
}
