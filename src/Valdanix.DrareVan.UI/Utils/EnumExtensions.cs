using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Valdanix.DrareVan.UI.Utils
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the Name of the value's [Display] attribute, or the value's name when it has none.
        /// </summary>
        public static string GetDisplayName(this Enum value)
        {
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            return member?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
        }
    }
}
