/*
 * Chooses the DataTemplate for an activation view model from its runtime type, testing
 * AvailableCheckoutsViewModel, then CurrentCheckoutViewModel, then ClientInfoViewModel, in that
 * order. The template properties are plain settable properties, filled in wherever the selector is
 * declared.
 */
using Valdanix.DrareVan.Activation.NLM;
using Valdanix.DrareVan.Models.BaseClasses;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    public class ActivationTemplateSelector : DataTemplateSelector
    {

        public DataTemplate ActivationTemplate { get; set; }

        public DataTemplate ClientInfoTemplate { get; set; }

        public DataTemplate AvailableCheckoutsTemplate { get; set; }

        public DataTemplate CurrentCheckoutTemplate { get; set; }

        public DataTemplate TrialRequestFormTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item gets a null template.
            if (item == null)
            {
                return null;
            }

            // The as cast yields null for items that are not IViewModel, so every is-test below
            // fails; such items, like any view model that matches none of the tests, get
            // ActivationTemplate.
            IViewModel viewModel = item as IViewModel;
            // Identify available Checkouts
            if (viewModel is AvailableCheckoutsViewModel)
                return AvailableCheckoutsTemplate;

            // Identify current Checkouts
            if (viewModel is CurrentCheckoutViewModel)
                return CurrentCheckoutTemplate;

            if (viewModel is ClientInfoViewModel)
            {
                return ClientInfoTemplate;
            }

            return ActivationTemplate;
        }
    }
}
