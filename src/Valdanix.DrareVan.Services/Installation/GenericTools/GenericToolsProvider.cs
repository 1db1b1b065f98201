using System.Linq;
using Valdanix.DrareVan.Models;

namespace Valdanix.DrareVan.Services.Installation.GenericTools
{
    public class GenericToolsProvider
    {
        private readonly GenericToolProfile _profile;

        public GenericToolsProvider(AppModel app)
        {
            _profile = GenericToolsProfilesProvider.GetGenericToolsData().FirstOrDefault(p => p.AppGuid == app?.Guid);
        }

        public string AddinName => _profile?.AddinName;

        public string LicenseNameTranslationKey => _profile?.LicenseNameTranslationKey;

        public bool RestartAfterInstallRequired => _profile?.RestartAfterInstallRequired ?? false;

        public bool IsToolGeneric()
        {
            return _profile != null;
        }
    }
}
