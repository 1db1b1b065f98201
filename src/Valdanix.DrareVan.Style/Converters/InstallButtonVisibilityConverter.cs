/*
 * Picks the visibility of an install button from a bound model. An AppModel hides it only when it
 * is both installed and activated, and a ProductModel hides it only when every feature is both.
 * Any other value, null included, yields Hidden rather than Collapsed. Conversion is one-way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Valdanix.DrareVan.Models;

namespace Valdanix.DrareVan.Style.Converters
{
    [ValueConversion(typeof(AppModel), typeof(AppModel)), ValueConversion(typeof(ProductModel), typeof(ProductModel))]
    public class InstallButtonVisibilityConverter : IValueConverter
    {
        ///<inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var appModel = value as AppModel;
            if (appModel != null)
            {
                if (appModel.IsInstalled() && appModel.IsAppActivated)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }

            var productModel = value as ProductModel;
            if (productModel != null)
            {
                // Each feature adds one flag. A product with no features adds none, so the Any
                // check below finds no false and the button is collapsed.
                var instaledActivatedFeatures = new List<bool>();
                productModel.Features.ForEach(x => instaledActivatedFeatures.Add(x.IsAppActivated && x.IsInstalled()));

                if (instaledActivatedFeatures.Any(x => x == false))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }

            return Visibility.Hidden;
        }

        ///<inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
