/*
 * Maps whether a bound value is null to a Visibility. The ConverterParameter, a
 * VisibilityConverterParameter value, chooses Hidden or Collapsed for the invisible state and
 * whether null means shown or not shown. The instance is used inline as a markup extension, and
 * conversion is one-way.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class NullToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility returnVisibility = Visibility.Collapsed;

            // A null parameter gives an empty nullable and returns Collapsed. A parameter of
            // another type, such as the plain string a XAML attribute produces, throws
            // InvalidCastException, so the enum value must be passed, for example through
            // x:Static.
            VisibilityConverterParameter? visibilityConverterParameter = (VisibilityConverterParameter?)parameter;

            if(!visibilityConverterParameter.HasValue)
            {
                return returnVisibility;
            }


            // UnsetValue, or a parameter value not listed in the switch, leaves the default
            // Collapsed.
            if (value != DependencyProperty.UnsetValue && visibilityConverterParameter.HasValue)
            {
                
                switch (visibilityConverterParameter.Value)
                {
                    case VisibilityConverterParameter.NotNullToVisibilityHidden:
                        // Hidden keeps the element's layout space while it is invisible, whereas
                        // the Collapsed variants below remove it.
                        returnVisibility = value != null ? Visibility.Visible : Visibility.Hidden;
                        break;
                    case VisibilityConverterParameter.NotNullToVisibilityHiddenInvert:
                        // The Invert variants show the element only when the value is null.
                        returnVisibility = value == null ? Visibility.Visible : Visibility.Hidden;
                        break;

                    case VisibilityConverterParameter.NotNullToVisibilityCollapsed:
                        returnVisibility = value != null ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case VisibilityConverterParameter.NotNullToVisibilityCollapsedInvert:
                        returnVisibility = value == null ? Visibility.Visible : Visibility.Collapsed;
                        break;
                }
            }

            return returnVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
