using System.Collections.Generic;
using Valdanix.DrareVan.Models.Constants;

namespace Valdanix.DrareVan.Services.Installation.GenericTools
{
    /// <summary>
    /// A tool installed by its own installer with its own Revit add-in manifest (.addin), not built for the Dock.
    /// </summary>
    public class GenericToolProfile
    {
        public string AppGuid { get; set; }
        public string AddinName { get; set; }
        public string LicenseNameTranslationKey { get; set; }
        public bool RestartAfterInstallRequired { get; set; }
    }

    public static class GenericToolsProfilesProvider
    {
        private static readonly List<GenericToolProfile> _profiles = new List<GenericToolProfile>
        {
            // installs its own bundle into ApplicationPlugins, which Revit reads only when it starts
            new GenericToolProfile { AppGuid = AppGuid.HolixaForRevit, LicenseNameTranslationKey = "labelValrizoLicense", RestartAfterInstallRequired = true }
        };

        public static List<GenericToolProfile> GetGenericToolsData()
        {
            return _profiles;
        }
    }
}
