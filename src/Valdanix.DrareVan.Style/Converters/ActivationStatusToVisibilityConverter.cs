/*
 * Maps a bound AppActivationStatus to a WPF Visibility, and three boolean flags choose which rule
 * set applies. The flags are checked in a fixed order: IsProductListView, then IsProductInfoView,
 * then InvisibleIfFreeTool, so when several are set only the first true one decides. ProvideValue
 * returns the instance itself, so the converter can be written inline in XAML as a markup
 * extension. Only one-way binding is supported.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    using Valdanix.DrareVan.Models;

    public class ActivationStatusToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public bool IsProductListView { get; set; }

        public bool IsProductInfoView { get; set; }

        public bool InvisibleIfFreeTool { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var visibility = Visibility.Collapsed;
            // The unbox expects a boxed AppActivationStatus, and any other non-null type throws
            // InvalidCastException.
            var activationStatus = (AppActivationStatus)value;

            if (IsProductListView)
            {
                // List view is visible only for Expired, InTrial, FreeTool and NonActivated.
                // Perpetual, Subscription, ThirdPartyLicense and every other status collapse.
                visibility = activationStatus == AppActivationStatus.Expired || activationStatus == AppActivationStatus.InTrial || activationStatus == AppActivationStatus.FreeTool || activationStatus == AppActivationStatus.NonActivated 
                    ? Visibility.Visible 
                    : Visibility.Collapsed;
            }
            else if (IsProductInfoView)
            {
                // Info view hides only NonActivated. For example, FreeTool is visible here but
                // collapsed in the default rule below.
                visibility = activationStatus == AppActivationStatus.NonActivated ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (InvisibleIfFreeTool)
            {
                visibility = activationStatus == AppActivationStatus.FreeTool ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                // With no flag set, FreeTool and NonActivated collapse and every other status is
                // visible. For example, Expired shows here and in list view alike.
                visibility = activationStatus == AppActivationStatus.FreeTool || activationStatus == AppActivationStatus.NonActivated ? Visibility.Collapsed : Visibility.Visible;
            }

            return visibility;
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
