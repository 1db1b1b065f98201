/*
 * Two one-way WPF value converters for the activation views: one turns a collection of licenses
 * into a Visibility, the other supplies translated text for the activate button. Both ConvertBack
 * methods throw NotImplementedException, so neither converter can sit on a TwoWay binding.
 */
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Mui;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Valdanix.DrareVan.Activation
{
    public class ActivatedLicensesToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// When true, swaps the two results: a non-empty license collection collapses the element
        /// and an empty one shows it.
        /// </summary>
        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            // Count() walks the whole sequence; a value that is not an
            // IEnumerable<LicenseListItemModel>, such as a plain string, takes the same path as an
            // empty collection.
            if (value is System.Collections.Generic.IEnumerable<LicenseListItemModel> licenses && licenses.Count() > 0)
                return this.Inverse ? Visibility.Collapsed : Visibility.Visible;

            return this.Inverse ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ActivationButtonTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            // Non-null input must be a bool, or this cast throws InvalidCastException.
            var boolValue = (bool)value;
            // The text comes from MuiHelper.TranslateText, which is given the key buttonActivate
            // and the text Activate.
            return MuiHelper.TranslateText("buttonActivate", "Activate");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
