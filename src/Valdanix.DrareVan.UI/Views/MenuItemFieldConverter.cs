using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// Reads the public property or field named by the converter parameter (e.g. "Text"): the tools' dockable menu items
    /// (Valdanix.AppApi.Models.Menu.DockableMenuItem) keep their members as fields, which a Binding path cannot name.
    /// </summary>
    public class MenuItemFieldConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = parameter as string ?? string.Empty;
            return value?.GetType().GetProperty(name)?.GetValue(value) ?? value?.GetType().GetField(name)?.GetValue(value);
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
