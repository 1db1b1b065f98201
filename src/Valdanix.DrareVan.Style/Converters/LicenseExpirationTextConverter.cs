/*
 * Builds a translated one-line expiry label for a LicenseListItemModel. The wording depends on
 * whether the expiration date is in the future or the past, and on the activation status. A future
 * date is written out in the label, while a past one only reads as expired. Unmatched statuses,
 * values that are not the model, and an expiration exactly equal to the current time give an empty
 * string. Null input gives null, and any exception is logged and turned into null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services.Logger;

namespace Valdanix.DrareVan.Style.Converters
{
    [ValueConversion(typeof(LicenseListItemModel), typeof(string))]
    public class LicenseExpirationTextConverter : MarkupExtension, IValueConverter
    {
        ///<inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return null;
                }

                var licenseModel = value as LicenseListItemModel;
                // Stays empty unless one of the status branches below sets it, so a value that is
                // not a LicenseListItemModel returns an empty string rather than null.
                string result = "";

                if (licenseModel != null)
                {
                    if (licenseModel.LicExpirationDate > DateTime.Now)
                    {
                        // The "d" format uses the current thread culture's short date pattern, not
                        // the culture argument passed to Convert.
                        string Date = licenseModel.LicExpirationDate.ToString("d");

                        if (licenseModel.ActivationStatus == AppActivationStatus.PerpetualMaintenance)
                        {
                            // For example, a PerpetualMaintenance license with a future date
                            // yields the translated prefix, a space, then the short date.
                            result = MuiHelper.TranslateText("labelPerpetualLicenseExpiring", "Perpetual - maintenance expires on")
                                + " " + Date;
                        }
                        else if (licenseModel.ActivationStatus == AppActivationStatus.Subscription)
                        {
                            result = MuiHelper.TranslateText("labelSubscriptionExpiring", "Subscription - expires on")
                                + " " + Date;
                        }
                        else if (licenseModel.ActivationStatus == AppActivationStatus.Trial)
                        {
                            result = MuiHelper.TranslateText("labelTrialExpiring", "Trial - expires on")
                                + " " + Date;
                        }
                    }
                    else
                    {
                        // An expiration date equal to the current instant passes neither
                        // comparison and leaves the result empty.
                        if (licenseModel.LicExpirationDate < DateTime.Now)
                        {
                            if (licenseModel.ActivationStatus == AppActivationStatus.PerpetualMaintenance)
                            {
                                // The perpetual case joins three separately translated pieces,
                                // giving text such as "Perpetual - Maintenance expired".
                                result = MuiHelper.TranslateText("labelPerpetual", "Perpetual") + " - "
                                + MuiHelper.TranslateText("labelMaintenance", "Maintenance") + " "
                                + MuiHelper.TranslateText("textExpired", "expired");
                            }
                            else if (licenseModel.ActivationStatus == AppActivationStatus.Subscription)
                            {
                                result = MuiHelper.TranslateText("labelSubscription", "Subscription") + " "
                                + MuiHelper.TranslateText("textExpired", "expired");
                            }
                            else if (licenseModel.ActivationStatus == AppActivationStatus.Trial)
                            {
                                result = MuiHelper.TranslateText("labelTrial", "Trial") + " "
                                + MuiHelper.TranslateText("textExpired", "expired");
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // The error is logged with a fixed error id and not rethrown, so the binding
                // receives null instead of an exception.
                LoggerInternal.WriteLine("ErrId:bb64587532b94bf39376f5ea4233f041\nUnexpected error occurred on License Expiration Text Converter", ex);
            }

            return null;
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
