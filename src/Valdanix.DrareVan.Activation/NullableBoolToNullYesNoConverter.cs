/*
 * A value converter that is also a markup extension, so XAML can create it inline; ProvideValue
 * returns the instance itself. Convert passes a bool through, negated when Inverse is true, and
 * returns false for null, for UnsetValue or for any value that cannot be cast to bool.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Valdanix.DrareVan.Activation
{
    public class NullableBoolToNullYesNoConverter : MarkupExtension, IValueConverter
    {
        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // UnsetValue can arrive before a binding has a value; it goes to the same false
                // result as null.
                if (value != null && value != DependencyProperty.UnsetValue)
                {
                    return this.Inverse ? !(bool)value : (bool)value;
                }
            }
            catch { }
            return false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Applies the same optional negation on the way back and expects a bool; with Inverse
            // true, an incoming true becomes false.
            return this.Inverse ? !(bool)value : (bool)value;
        }
    }
}
