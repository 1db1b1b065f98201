using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Models.ExtensionMethods
{
    /// <summary>
    /// Utility class to handle product combinations.
    /// </summary>
    public static class ProductCombinationUtils
    {
        /// <summary>
        /// Removes products from the list whose apps are all contained in another product (duplicates).
        /// </summary>
        /// <param name="products">Collection of products to remove duplicates from.</param>
        public static void RemoveDuplicateProducts(this List<ProductModel> products)
        {
            var duplicateProducts = new List<ProductModel>();

            // Identify products whose apps are all contained in another product in the list.
            foreach (var product in products)
            {
                var toCompare = products.FindAll(p => p.Guid != product.Guid && !duplicateProducts.Contains(p));
                if (product.GetSingleApps(false).Any() && toCompare.Any(p => product.GetSingleApps(false).All(a => p.GetSingleApps(false).Any(app => app.Guid == a.Guid))))
                {
                    duplicateProducts.Add(product);
                }
            }

            // Remove the duplicate products identified.
            products.RemoveAll(p => duplicateProducts.Any(t => t.Guid == p.Guid));
        }
    }
}
