/*
 * One-way converter that shows a List<string> as one comma-separated string, returning null for
 * null input or an empty list; ConvertBack throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Valdanix.DrareVan.Activation
{
    public class ListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            List<string> stringList = value as List<string>;
            if (stringList.Count > 0)
            {
                string newString = "";
                foreach (string s in stringList)
                {
                    newString += s + ", ";
                }
                // Drops the trailing separator: for ["A", "B"] the loop builds "A, B, " and
                // cutting two characters gives "A, B".
                newString = newString.Substring(0, newString.Length - 2);
                return newString;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
