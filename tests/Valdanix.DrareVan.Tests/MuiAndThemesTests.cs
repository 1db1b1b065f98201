using System.Reflection;
using Ac.Mui;
using Valdanix.DrareVan.Mui;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    [Collection(WebStandIn.Collection)]
    public class MuiAndThemesTests
    {
        [Fact]
        public void TextComesInChosenLanguageWhenResourcesHoldItElseDefault()
        {
            var assembly = typeof(MuiAndThemesTests).Assembly;
            var language = Localization.Language;
            try
            {
                Localization.Language = "de";
                Assert.Equal("Über", Localization.GetString(assembly, "buttonAbout", "About", null, false, false));
                Assert.Equal("Close", Localization.GetString(assembly, "buttonClose", "Close", null, false, false));
                Assert.Equal("Close", MuiHelper.TranslateText("buttonClose", "Close"));
                Localization.Language = "fr";
                Assert.Equal("About", Localization.GetString(assembly, "buttonAbout", "About", null, false, false));
            }
            finally
            {
                Localization.Language = language;
            }
        }
    }
}
