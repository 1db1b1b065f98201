/*
 * Turns a TrialType into translated trial text: either a longer description or a short button
 * caption, depending on TrialButtonText. The value must be a boxed TrialType, because the direct
 * cast throws for an unrelated type, and null gives null. Free and Paid each have both texts, and
 * any other TrialType value returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Mui;

namespace Valdanix.DrareVan.Style.Converters
{

    [ValueConversion(typeof(TrialType), typeof(string))]
    public class TrialTextConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Text for product trial button
        /// </summary>
        public bool TrialButtonText { get; set; }

        /// <summary>
        /// Send to Faq link
        /// </summary>
        public bool FaqLink { get; set; }

        ///<inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The unboxing cast throws InvalidCastException for an unrelated type instead of
            // returning null.
            var trialType = (TrialType) value;

            // Description label
            if (!TrialButtonText)
            {
                if (trialType == TrialType.Free)
                {
                    return MuiHelper.TranslateText("labelYouCanTryOutFreeOfCharge",
                        "Try this product for 14 days free of charge. To start your trial, please fill out the form below and trial activation code will be sent to specified email.");
                }

                if (trialType == TrialType.Paid)
                {
                    return MuiHelper.TranslateText("labelPaidTrial",
                        "This product can be tested out by taking a premium 30-Day Trial that includes sample Revit families & configurations, 30-day license with technical support and 1 hour of personal online training. Fill out the form below and we’ll contact you.");
                }
            }

            // Description button
            if (TrialButtonText)
            {
                if (trialType == TrialType.Free)
                {
                    return MuiHelper.TranslateText("buttonGetTrialCode", "Get trial code");
                }

                if (trialType == TrialType.Paid)
                {
                    return MuiHelper.TranslateText("buttonRequestTrial", "Request trial");
                }
            }

            // Reached for TrialType values other than Free and Paid, in either mode.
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
