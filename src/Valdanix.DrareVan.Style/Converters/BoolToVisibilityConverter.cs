/*
 * Converts a bound bool to Visible or Collapsed, with the result flipped when Inverse is set. It
 * is used inline as a markup extension, and conversion is one-way.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool, null included, counts as false.
            var bvalue = value is bool && (bool)value;
            var visibility = Visibility.Collapsed;

            // Only UnsetValue is forced to Collapsed whatever Inverse is set to. Null goes through
            // the mapping, so with Inverse true a null value gives Visible.
            if (value != DependencyProperty.UnsetValue)
            {
                // Acts as an exclusive-or. Value true with Inverse false gives Visible, true with
                // true gives Collapsed, and false with true gives Visible.
                visibility = bvalue != Inverse ? Visibility.Visible : Visibility.Collapsed;
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
