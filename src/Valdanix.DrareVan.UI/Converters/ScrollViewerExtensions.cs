/*
 * Attached property that makes a ScrollViewer move exactly one line per mouse-wheel event instead
 * of using its default wheel scrolling. Setting it to true subscribes a static PreviewMouseWheel
 * handler and setting it to false removes it. The change callback fires only when the value
 * actually changes, so setting true again doesn't subscribe a second time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valdanix.DrareVan.UI.Converters
{
    public class ScrollViewerExtensions : DependencyObject
    {
        public static readonly DependencyProperty IsVerticalScrollOnWheelEnabledProperty =
        DependencyProperty.RegisterAttached("IsVerticalScrollOnWheelEnabled",
            typeof(bool),
            typeof(ScrollViewerExtensions),
            new PropertyMetadata(false, OnIsVerticalScrollOnWheelEnabledChanged));

        public static bool GetIsVerticalScrollOnWheelEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsVerticalScrollOnWheelEnabledProperty);
        }

        public static void SetIsVerticalScrollOnWheelEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsVerticalScrollOnWheelEnabledProperty, value);
        }

        /// <summary>
        /// Set this only on a ScrollViewer: the as-cast gives null for any other element, and the
        /// subscription then throws.
        /// </summary>
        private static void OnIsVerticalScrollOnWheelEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sv = d as ScrollViewer;
            if ((bool)e.NewValue)
            {
                sv.PreviewMouseWheel += sv_PreviewMouseWheel;
            }
            else
            {
                sv.PreviewMouseWheel -= sv_PreviewMouseWheel;
            }
        }

        private static void sv_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var sv = sender as ScrollViewer;
            // Only the sign of Delta matters: 120 and 360 both scroll one line up, and zero or a
            // negative value scrolls one line down.
            if (e.Delta > 0)
            {
                sv.LineUp();
            }
            else
            {
                sv.LineDown();
            }

            // Marking the event handled stops the ScrollViewer's own wheel handling, so only the
            // one-line step applies.
            e.Handled = true;
        }
    }
}
