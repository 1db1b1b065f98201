/*
 * Maps a ProductModel's activation status and license type to a translated license description,
 * with the English text as fallback. The checks run in a fixed order and the first match wins, so
 * a network license gets the network text unless its status is Free. Null input, or input that is
 * not a ProductModel, gives null. Returning itself from ProvideValue lets XAML use the converter
 * inline as a markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Mui;

namespace Valdanix.DrareVan.Style.Converters
{
    [ValueConversion(typeof(ProductModel), typeof(string))]
    public class LicenseDescriptionConverter : MarkupExtension, IValueConverter
    {
        ///<inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var productModel = value as ProductModel;

            if (productModel == null)
            {
                return null;
            }

            // Subscription and Trial skip network licenses here, so those fall through to the
            // network text below.
            if (productModel.ActivationStatus == AppActivationStatus.Subscription
                && productModel.LicenseType != LicenseType.Network)
            {
                return MuiHelper.TranslateText("textSubscriptionDescription",
                  "Subscription - provides access to a solution for a certain period of time, including any updates, bug fixes or new versions released during the period.");
            }

            if (productModel.ActivationStatus == AppActivationStatus.Trial
               && productModel.LicenseType != LicenseType.Network)
            {
                return MuiHelper.TranslateText("textTrialDescription",
                    "Trial - provides user full access to a certain solution for 14-day period for evaluation purposes. Trial expiration date is determined from the moment it is requested, not from the moment it is activated.");
            }

            if (productModel.LicenseType == LicenseType.Network
                && productModel.ActivationStatus != AppActivationStatus.Free)
            {
                return MuiHelper.TranslateText("textNetworkLicenseDescription",
                    "Network Activation Service allows users to move any number of owned standalone licenses to company network to be shared among users.");
            }

            // PerpetualMaintenance reaches this point only for non-network licenses, because the
            // network check above already returned for every network status except Free.
            if (productModel.ActivationStatus == AppActivationStatus.PerpetualMaintenance)
            {
                return MuiHelper.TranslateText("textMaintenanceDescription",
                    "Maintenance - while active provides access to any updates, bug fixes, new features and versions of a certain solution.");
            }

            // Free matches for any license type, network included, because the network branch
            // skipped Free.
            if (productModel.ActivationStatus == AppActivationStatus.Free)
            {
                return MuiHelper.TranslateText("textFreeToolDescription",
                    "This is a free tool");
            }

            // Any other combination of status and license type produces an empty string, unlike
            // the null returned for input that is not a ProductModel.
            return "";
        }

        ///<inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        ///<inheritdoc />
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
