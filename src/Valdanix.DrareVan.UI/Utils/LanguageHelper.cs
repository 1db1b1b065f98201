/*
 * Picks the dock's language code. It uses the language saved in dock settings when the theme's
 * configured language list includes it, otherwise the theme's own language, and falls back to
 * "en". GetLanguagesArray reads the theme's comma-separated list, and GetAvailableLanguages
 * narrows the Language enum to the names in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Themes;

namespace Valdanix.DrareVan.UI.Utils
{
    public class LanguageHelper
    {
        public static string GetDockLanguage()
        {
            var result = string.Empty;
            // Any exception while reading theme or dock settings is swallowed and leaves result
            // empty, so the method then returns "en".
            try
            {
                var themeLanguage = ThemeManager.GetValue("LanguageTwoLetters");
                var dockProvider = DockSettingsProvider.ConstructRepository().Load();
                var dockSettingsLanguage = dockProvider?.DockSettings?.LanguageTwoLetters ?? string.Empty;
                var availableLanguagesArray = GetLanguagesArray(out bool useMultiLanguageDock);
                List<KeyValuePair<string, string>> availableLanguagesKeyValuePairs = new List<KeyValuePair<string, string>>();
                // With no configured language list the pair list stays empty, so the saved dock
                // language is never chosen and the theme language is used.
                if (useMultiLanguageDock)
                {
                    availableLanguagesKeyValuePairs = GetAvailableLanguages(availableLanguagesArray);
                }

                // The key match here ignores case, but GetAvailableLanguages compares enum names
                // with the list case-sensitively.
                result = availableLanguagesKeyValuePairs.Any(x => x.Key.Equals(dockSettingsLanguage, StringComparison.OrdinalIgnoreCase)) ? dockSettingsLanguage : themeLanguage;
            }
            catch
            {
            }
            if (string.IsNullOrWhiteSpace(result))
            {
                result = "en";
            }

            return result;
        }

        public static List<KeyValuePair<string, string>> GetAvailableLanguages(string[] languagesArray)
        {
            List<KeyValuePair<string, string>> languages = new List<KeyValuePair<string, string>>();
            //all available langauges
            var allLanguages = Enum.GetValues(typeof(Language)).Cast<Language>().Select(t =>
                 new KeyValuePair<string, string>(t.ToString(), t.GetDisplayName())).ToList();
            var filteredAvaialbleLanguages = allLanguages.Where(x => languagesArray.Contains(x.Key)).ToList();
            return filteredAvaialbleLanguages.ToList();
        }

        public static string[] GetLanguagesArray(out bool useMultiLanguageDock)
        {
            // Empty entries are dropped, so "en,,de" yields [en, de]; a missing setting yields
            // null and a value made only of commas yields an empty array, and both set
            // useMultiLanguageDock to false.
            var languagesCommaSeparated = ThemeManager.GetValue("LanguagesCommaSeparated")?.Split(',')?.Where(x => !string.IsNullOrEmpty(x))?.ToArray();
            useMultiLanguageDock = languagesCommaSeparated?.Any() == true;
            return languagesCommaSeparated;
        }
    }
}
