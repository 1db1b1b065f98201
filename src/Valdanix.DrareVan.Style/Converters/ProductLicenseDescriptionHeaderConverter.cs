/*
 * Chooses a translated header for a ProductModel's license section, optionally upper-cased. A
 * network license wins over any status, Subscription and PerpetualMaintenance share the
 * Subscription label, Trial shows "Free trial", and anything else is empty. Null input, or input
 * that is not a ProductModel, gives null.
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
    public class ProductLicenseDescriptionHeaderConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Set to True if Uppercase text rquired
        /// </summary>
        public bool ToUpper { get; set; }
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

            var result = "";

            // This check runs first, so a network product never shows a subscription or trial
            // header, whatever its activation status.
            if (productModel.LicenseType == LicenseType.Network)
            {
                result = MuiHelper.TranslateText("labelNetworkService", "Network service");
            }
            else if (productModel.ActivationStatus == AppActivationStatus.Subscription
                || productModel.ActivationStatus == AppActivationStatus.PerpetualMaintenance)
            {
                // PerpetualMaintenance also lands here, so it shows the same Subscription header
                // as a subscription.
                result = MuiHelper.TranslateText("labelSubscription", "Subscription");
            }
            else if (productModel.ActivationStatus == AppActivationStatus.Trial)
            {
                result = MuiHelper.TranslateText("labelFreeTrial", "Free trial");
            }

            // The parameterless ToUpper uses the current culture's casing rules, and an empty
            // result stays empty.
            if (ToUpper)
                result = result.ToUpper();

            return result;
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
