using Ac.Mui;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Models;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    [Collection(WebStandIn.Collection)]
    public class MuiAndThemesTests
    {
        [Fact]
        public void TextsComeInTheLanguageChosenInTheDockSettings()
        {
            var settings = DockSettingsProvider.ConstructRepository();
            var previous = settings.Load();
            var language = Localization.Language;
            var languages = WebStandIn.SetSettings(new[] { "LanguagesCommaSeparated" }, "en,fr");
            try
            {
                settings.Save(new DockSettingsProvider { DockSettings = new DockSettingsModel { LanguageTwoLetters = "fr" } });

                new Start().SetAcMuiLanguage();

                Assert.Equal("fr", Localization.Language);
            }
            finally
            {
                WebStandIn.SetSettings(new[] { "LanguagesCommaSeparated" }, languages);
                settings.Save(previous);
                Localization.Language = language;
            }
        }
    }
}
