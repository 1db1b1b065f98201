using System.Collections.Generic;

namespace Valdanix.DrareVan.Models.DTO
{
    /// <summary>
    /// Represents the root object of the App Store source metadata responce.
    /// Contains details about the Dock installer and its associated products.
    /// </summary>
    public class AppStoreSource
    {
        /// <summary>
        /// The Dock installer's metadata.
        /// </summary>
        public DockModel Dock { get; set; }
        /// <summary>
        /// List of products available in the App Store.
        /// </summary>
        public List<ProductDescription> Products { get; set; } = new List<ProductDescription>();
    }
}
