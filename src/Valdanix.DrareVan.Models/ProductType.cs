namespace Valdanix.DrareVan.Models
{
    /// <summary>
    /// Kind of an item of the store. The catalogue ("Type" in AppStore source) and the files use
    /// several names for one kind; they are aliases of one value.
    /// </summary>
    public enum ProductType
    {
        /// <summary>Single app (a feature of a product).</summary>
        App,
        /// <summary>Product: a Revit tool made of apps (Features).</summary>
        Product,
        Suite = Product,
        AppWPFK = Product,
        RevitPack = Product,
        Standalone = Product,
        Bundle = Product,
        /// <summary>Product group: a pack of products (Products).</summary>
        ProductGroup,
        Master = ProductGroup,
        PackGroup = ProductGroup,
        Group = ProductGroup,
        Subscription = ProductGroup,
        /// <summary>The Dock itself (its self-update).</summary>
        Dock,
        /// <summary>Placeholder for a licensed app short name that no product holds.</summary>
        LicenseOnly,
        License = LicenseOnly
    }
}
