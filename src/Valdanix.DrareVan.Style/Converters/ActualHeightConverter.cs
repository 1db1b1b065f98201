/*
 * Derives a size from a bound double, such as an element's ActualHeight. Whichever of DivideBy,
 * Percentage or Reduce is non-zero first, checked in that order, decides the result, and the
 * height is halved when all three are zero. The instance returns itself as a markup extension, and
 * conversion is one-way.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class ActualHeightConverter : MarkupExtension, IValueConverter
    {
        public int DivideBy { get; set; }

        public int Percentage { get; set; }

        public int Reduce { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The double is truncated to int before any arithmetic, so the branches below use
                // integer math. For example, 101.7 becomes 101, and DivideBy 2 then gives 50.
                int realHeight = (int)(double)value;

                if (DivideBy != 0)
                {
                    return realHeight / DivideBy;
                }

                if (Percentage != 0)
                {
                    // Multiplying before dividing keeps integer precision: 101 * 33 / 100 = 33,
                    // where dividing first would give 101 / 100 * 33 = 33 only by luck and 0 for
                    // heights under 100.
                    return realHeight * Percentage / 100;
                }

                if (Reduce != 0)
                {
                    int res = 0;
                    // The result is clamped at zero, so height 30 with Reduce 50 returns 0 rather
                    // than -20.
                    int reducedHeight = realHeight - Reduce;

                    if (reducedHeight > 0)
                    {
                        res = reducedHeight;
                    }

                    return res;
                }

                // Unlike the other branches this returns a double, not an int. For example, 101 *
                // 0.5 = 50.5.
                return realHeight * 0.5;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
