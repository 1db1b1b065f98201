/*
 * Maps a bound bool to Visible or Collapsed, with Inverse swapping the result. Unlike
 * BoolToVisibilityConverter, null is treated like UnsetValue and always yields Collapsed whatever
 * Inverse is set to.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class BoolToVisibilityConverterInverse : MarkupExtension, IValueConverter
    {
        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value that is not a bool, such as a string, counts as false, so it
            // becomes Visible when Inverse is set.
            var bvalue = value is bool && (bool)value;
            var visibility = Visibility.Collapsed;

            if (value != null && value != DependencyProperty.UnsetValue)
            {
                // With Inverse true, true maps to Collapsed and false to Visible. With Inverse
                // false, true maps to Visible and false to Collapsed.
                visibility = Inverse ? bvalue ? Visibility.Collapsed : Visibility.Visible : bvalue ? Visibility.Visible : Visibility.Collapsed;
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
