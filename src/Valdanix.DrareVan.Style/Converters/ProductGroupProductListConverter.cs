/*
 * Filters a ProductModel's child products down to those with any activation, a network license, a
 * status other than NotActivated, or free status. It returns the lazy Where sequence. Null input
 * and an empty product list give null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Valdanix.DrareVan.Models;

namespace Valdanix.DrareVan.Style.Converters
{
    [ValueConversion(typeof(ProductModel), typeof(string))]
    public class ProductGroupProductListConverter : IValueConverter
    {
        ///<inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value == null)
            {
                return null;
            }

            var productGroupModel = value as ProductModel;
            if (productGroupModel.Products.Count != 0)
            {
                // Where is deferred, so the predicate runs again each time the binding target
                // enumerates the result.
                return productGroupModel.Products.Where(p => p.IsAnyActivated() ||
                p.LicenseType == LicenseType.Network || p.ActivationStatus != AppActivationStatus.NotActivated || p.IsFree());
            }

            return null;
        }

        ///<inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this;
        }
    }
}
