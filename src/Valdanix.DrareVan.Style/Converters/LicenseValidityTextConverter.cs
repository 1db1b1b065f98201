/*
 * Produces a translated label for how long a product-type ProductModel stays valid. It counts
 * whole days until ValidUntil, or until MaintenanceValidUntil for maintenance. The day count
 * selects a phrase: a date beyond 30 days, one month at exactly 30, a count of days below that, or
 * expired. The license type and status then choose the prefix. Null gives null, while other values
 * and non-product types give an empty string.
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
    public class LicenseValidityTextConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// When true, the maintenance date and the Maintenance prefix are used whatever the
        /// product's status or license type.
        /// </summary>
        public bool IsMaintenance { get; set; }

        ///<inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var productModel = value as ProductModel;

            string result = "";

            // The null-conditional check also filters out values that are not a ProductModel,
            // since their Type then compares as null and fails the match.
            if (productModel?.Type == ProductType.Product)
            {
                int days = 0;

                if (IsMaintenance || (productModel.ActivationStatus == AppActivationStatus.PerpetualMaintenance
                    && productModel.LicenseType != LicenseType.Network))
                {
                    // Ceiling rounds partial days up. With 2.3 days left the count is 3, and half
                    // a day past expiry gives Ceiling(-0.5), which casts to 0 and reads as
                    // expired.
                    days = (int)Math.Ceiling((productModel.MaintenanceValidUntil - DateTime.Now).TotalDays);
                }
                else
                {
                    days = (int)Math.Ceiling((productModel.ValidUntil - DateTime.Now).TotalDays);
                }

                var remainingDays = "";
                // For example, 30.4 days left rounds to 31 and shows the date, 29.2 rounds to 30
                // and shows one month, and 0.1 rounds to 1 and shows one day.
                if (days > 30)
                {
                    if (IsMaintenance || (productModel.ActivationStatus == AppActivationStatus.PerpetualMaintenance
                        && productModel.LicenseType != LicenseType.Network))
                    {
                        remainingDays = MuiHelper.TranslateText("textExpiresOn", "expires on") + " "
                        + productModel.MaintenanceValidUntil.ToString("dd MMM yyyy");
                    }
                    else
                    {
                        remainingDays = MuiHelper.TranslateText("textExpiresOn", "expires on") + " "
                        + productModel.ValidUntil.ToString("dd MMM yyyy");
                    }
                }
                else if (days == 30)
                {
                    remainingDays = MuiHelper.TranslateText("textExpiresIn", "expires in") + " " + 1.ToString() + " "
                    + MuiHelper.TranslateText("labelMonth", "month");
                }
                else if (days < 30 && days > 1)
                {
                    remainingDays = MuiHelper.TranslateText("textExpiresIn", "expires in") + " " + days.ToString() + " "
                    + MuiHelper.TranslateText("labelDays", "days");
                }
                else if (days == 1)
                {
                    remainingDays = MuiHelper.TranslateText("textExpiresIn", "expires in") + " " + days.ToString() + " "
                    + MuiHelper.TranslateText("labelDay", "day");
                }
                else if (days <= 0)
                {
                    remainingDays = MuiHelper.TranslateText("textExpired", "expired");
                }
                // The day branches above cover every integer, so remainingDays is never empty past
                // this point.
                if (IsMaintenance)
                {
                    result = MuiHelper.TranslateText("labelMaintenance", "Maintenance") + " " + remainingDays;
                }
                else if (productModel.LicenseType == LicenseType.Network)
                {
                    // DateTime.MaxValue marks a network license with no end. It is checked before
                    // remainingDays is used, because the days branch would otherwise print that
                    // far-off date.
                    if (productModel.ValidUntil == DateTime.MaxValue)
                    {
                        result = MuiHelper.TranslateText("labelUnlimitedExpiration", "Expiration date unlimited");
                    }
                    else
                    {
                        result = MuiHelper.TranslateText("labelNetworkLicense", "Network") + " " + remainingDays;
                    }
                }
                else if (productModel.ActivationStatus == AppActivationStatus.PerpetualMaintenance)
                {
                    result = MuiHelper.TranslateText("labelMaintenance", "Maintenance") + " " + remainingDays;
                }
                else if (productModel.ActivationStatus == AppActivationStatus.Subscription)
                {
                    result = MuiHelper.TranslateText("labelSubscription", "Subscription") + " " + remainingDays;
                }
                else if (productModel.ActivationStatus == AppActivationStatus.Trial)
                {
                    // Trial has no prefix, so the first letter of the phrase is upper-cased, which
                    // relies on remainingDays being non-empty. Any other status leaves the result
                    // empty.
                    result = char.ToUpperInvariant(remainingDays[0]) + remainingDays.Substring(1);
                }
            }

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
