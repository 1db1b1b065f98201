/*
 * Chooses the trial confirmation template for an ActivationViewModel from its ProductTrialType:
 * Paid gives the paid template and Free gives the free one. A null item, any other item type, any
 * other trial type, or an exception while reading returns null, so no template is selected.
 */
using Valdanix.DrareVan.Models;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation.View.Converters
{
    public class TrialConfirmationTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are expected to be set in XAML; if one is left unset, its branch returns
        /// null too.
        /// </summary>
        public DataTemplate FreeTrialConfirmationTemplate { get; set; }
        public DataTemplate PaidTrialConfirmationTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                if (item != null)
                {
                    ActivationViewModel activationViewModel = item as ActivationViewModel;

                    if (activationViewModel != null)
                    {
                        // The read sits inside the try, so a throwing ProductTrialType getter
                        // yields null instead of an exception.
                        TrialType trialType = activationViewModel.ProductTrialType;

                        if (trialType == TrialType.Paid)
                        {
                            return PaidTrialConfirmationTemplate;
                        }
                        else if (trialType == TrialType.Free)
                        {
                            return FreeTrialConfirmationTemplate;
                        }
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
