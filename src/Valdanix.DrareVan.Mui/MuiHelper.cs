/*
 * Looks up localized text by key against this assembly, with an optional fallback default.
 */
using System.Reflection;
using Ac.Mui;

namespace Valdanix.DrareVan.Mui
{
    public class MuiHelper
    {
        public static string TranslateText(string key, string defaultValue)
        {
            return Localization.GetString(Assembly.GetExecutingAssembly(), key, defaultValue, null, false, false);
        }

        public static string TranslateText(string key)
        {
            // Forwards a null default to the two-argument overload.
            return TranslateText(key, null);
        }
    }
}
