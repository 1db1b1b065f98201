/*
 * Stores the dock's user settings, currently only the two-letter language code.
 */
namespace Valdanix.DrareVan.Models
{
    public class DockSettingsModel
    {
        private string _languageTwoLetters;
        public string LanguageTwoLetters { get => _languageTwoLetters; set => _languageTwoLetters = value; }

        public DockSettingsModel()
        {

        }
    }
}
