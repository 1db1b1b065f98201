/*
 * Turns an AppActivationStatus into a localized label through MuiHelper.TranslateText, passing
 * each status's resource key together with an English text. The label is upper-cased when ToUpper
 * is set. It returns itself from ProvideValue for inline XAML use, and only one-way conversion is
 * implemented.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    using Valdanix.DrareVan.Models;
    using Valdanix.DrareVan.Mui;

    public class AppActivationStatusConverter : MarkupExtension, IValueConverter
    {
        public bool ToUpper { get; set; }

        /// <summary>
        /// IsLifeCycle changes only the FreeTool label, switching it from the "Free" key to the
        /// 14-day trial key.
        /// </summary>
        public bool IsLifeCycle { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // The unbox requires a boxed AppActivationStatus, and any other type throws
            // InvalidCastException.
            var activationStatus = (AppActivationStatus)value;
            // Starts empty, so a status not matched by any branch below yields an empty string,
            // which stays empty after upper-casing.
            string activationStatusStr = "";

            if (activationStatus == AppActivationStatus.FreeTool)
            {
                if (IsLifeCycle)
                {
                    activationStatusStr = MuiHelper.TranslateText("label14dayTrial", "14-day trial");
                }
                else
                {
                    activationStatusStr = MuiHelper.TranslateText("labelFreeTool", "Free");
                }
            }
            else if (activationStatus == AppActivationStatus.Perpetual)
            {
                activationStatusStr = MuiHelper.TranslateText("labelPerpetualLicense", "Perpetual");
            }
            else if (activationStatus == AppActivationStatus.Subscription)
            {
                activationStatusStr = MuiHelper.TranslateText("labelSubscription", "Subscription");
            }
            else if (activationStatus == AppActivationStatus.InTrial)
            {
                activationStatusStr = MuiHelper.TranslateText("labelTrial", "Trial");
            }
            else if (activationStatus == AppActivationStatus.NonActivated)
            {
                activationStatusStr = MuiHelper.TranslateText("labelNonActivated", "Non activated");
            }
            else if (activationStatus == AppActivationStatus.ThirdPartyLicense)
            {
                activationStatusStr = MuiHelper.TranslateText("labelThirdPartyLicense", "Third-party license");
            }
            else if (activationStatus == AppActivationStatus.Expired)
            {
                activationStatusStr = MuiHelper.TranslateText("labelExpired", "Expired");
            }
                       

            // ToUpper() without arguments applies the current culture's casing rules, not the
            // culture argument passed to Convert.
            return ToUpper ? activationStatusStr.ToUpper() : activationStatusStr;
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
