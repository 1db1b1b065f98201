/*
 * Defines an attached property, IsUIValidationErrorSink, for FrameworkElements. When it is true,
 * the element listens for Validation.ErrorEvent bubbling from descendants and forwards
 * validation-rule errors to its DataContext through IUIValidationErrorSink, keyed by binding path.
 * The property-changed callback attaches or detaches the handler. The handler then records the
 * first remaining rule error for that path, or removes the path's entry when none remain.
 * Validation.Error is raised only for bindings with NotifyOnValidationError enabled.
 */
namespace Valdanix.DrareVan.Style.ValidationUtils
{
    using Valdanix.DrareVan.Models.BaseClasses;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public static class UIValidation
    {
        /// <summary>
        /// Registration in the static constructor assigns the field before any member is used. The
        /// default value false leaves the handler off.
        /// </summary>
        static UIValidation()
        {
            IsUIValidationErrorSinkProperty =
                DependencyProperty.RegisterAttached("IsUIValidationErrorSink", typeof(bool), typeof(UIValidation),
                    new PropertyMetadata(false, IsErrorSinkPropertyChangedCallback));
        }

        public static readonly DependencyProperty IsUIValidationErrorSinkProperty;

        /// <summary>
        /// Although the parameter is object, the property is registered as bool and SetValue
        /// rejects values of other types.
        /// </summary>
        public static void SetIsUIValidationErrorSink(DependencyObject obj, object value)
        {
            obj.SetValue(IsUIValidationErrorSinkProperty, value);
        }

        public static bool GetIsUIValidationErrorSink(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsUIValidationErrorSinkProperty);
        }

        public static void IsErrorSinkPropertyChangedCallback(DependencyObject dependencyObject,DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = dependencyObject as FrameworkElement;

            if (fe == null)
                throw new ArgumentException("IsUIValidationErrorSink property could be attached only to FrameworkElement descendants");

            // Removing first keeps at most one subscription. A new delegate to the same static
            // method compares equal to the one already added, so setting true twice does not
            // double the handler.
            fe.RemoveHandler(System.Windows.Controls.Validation.ErrorEvent, new RoutedEventHandler(HandleErrorEvent));
            if ((bool)e.NewValue)
                fe.AddHandler(System.Windows.Controls.Validation.ErrorEvent, new RoutedEventHandler(HandleErrorEvent));
        }


        public static void HandleErrorEvent(object sender, RoutedEventArgs e)
        {
            var err = (ValidationErrorEventArgs)e;

            // Only handle errors raised by a validation rule.
            if (err.Error.RuleInError == null)
                return;

            // sender is the element carrying the attached property, so the sink is that element's
            // DataContext, not the DataContext of the control that failed validation.
            var sink = ((FrameworkElement)sender).DataContext as IUIValidationErrorSink;

            if (sink == null)
            {
                PresentationTraceSources.DataBindingSource.TraceEvent(TraceEventType.Error, 0, 
                    "UIValidation.IsUIValidationErrorSink attached property's HandleError encountered an error: DataContext does not implement IUIValidationErrorSink");
                return;
            }

            // Errors are re-read from the source element because the event fires both when an
            // error is added and when it is removed. An empty result after a removal clears the
            // property's entry.
            var firstError = System.Windows.Controls.Validation.GetErrors((DependencyObject)err.OriginalSource)
                                     .FirstOrDefault(validationErrorInfo => validationErrorInfo.RuleInError != null);


            // The key is the binding path text, for example "User.Name" for a nested path. The
            // cast requires the error to come from a single Binding's BindingExpression.
            var propertyName = ((BindingExpression)err.Error.BindingInError).ParentBinding.Path.Path;

            // problem solved, remove validation errors
            if (firstError == null)
                sink.RemoveUIValidationError(propertyName);
            else
            {
                // ErrorContent is cast to string, so validation rules must return string error
                // content or an InvalidCastException is thrown.
                var newError = (string)firstError.ErrorContent;
                sink.AddUIValidationError(propertyName, newError);
            }

            // Marking the event handled stops ancestor handlers registered without
            // handledEventsToo from processing the same error.
            err.Handled = true;
        }

    }
}
