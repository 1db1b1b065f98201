/*
 * Multi-binding form of the status label converter. values[0] carries the AppActivationStatus, and
 * values[1] carries an optional resource key that affects only the ThirdPartyLicense label. Every
 * other status maps to the same keys and texts as AppActivationStatusConverter. ToUpper defaults
 * to true here. Because the class implements only IMultiValueConverter and not MarkupExtension, it
 * has to be declared as a resource instance.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Valdanix.DrareVan.Models;
    using Valdanix.DrareVan.Mui;


    public class AppActivationStatusMultiBindingConverter : IMultiValueConverter
    {
        /// <summary>
        /// Labels are upper-case unless XAML sets ToUpper to false.
        /// </summary>
        public bool ToUpper { get; set; } = true;

        public bool IsLifeCycle { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Indexes 0 and 1 are read unconditionally, so the MultiBinding must supply at least
            // two child bindings or an IndexOutOfRangeException is thrown.
            var activationStatusObj = values[0];
            var resKeyObj = values[1];
            string resKeyStr = String.Empty;
            
            // A child binding that yields no value passes DependencyProperty.UnsetValue. Treating
            // it like null stops it from reaching the enum cast below.
            if (activationStatusObj == null || activationStatusObj == DependencyProperty.UnsetValue)
            {
                return null;
            }

            // A missing or unset key leaves resKeyStr empty, which selects the generic third-party
            // label further down.
            if (resKeyObj != DependencyProperty.UnsetValue && resKeyObj != null)
            {
                resKeyStr = resKeyObj.ToString();
            }

            var activationStatus = (AppActivationStatus)activationStatusObj;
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
                if (string.IsNullOrEmpty(resKeyStr))
                {
                    activationStatusStr = MuiHelper.TranslateText("labelThirdPartyLicense", "Third-party license");    
                }
                else
                {
                    // The supplied key is translated first, with the translated generic
                    // third-party label passed as its second argument.
                    activationStatusStr = MuiHelper.TranslateText(resKeyStr, MuiHelper.TranslateText("labelThirdPartyLicense", "Third-party license"));
                }
            }
            else if (activationStatus == AppActivationStatus.Expired)
            {
                activationStatusStr = MuiHelper.TranslateText("labelExpired", "Expired");
            }
            
            // Upper-casing uses the current culture's rules, and an unmatched status still yields
            // an empty string.
            return ToUpper ? activationStatusStr.ToUpper() : activationStatusStr;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
