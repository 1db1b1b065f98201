

/*
 * Update policies for the dock, each with a localization key and default English caption. Allow is
 * zero, and values are stored in the registry by name.
 */
namespace Valdanix.MsiAppInstaller
{
    public enum UpdateAction
    {
        [Localized("globalCaptionAllowUpdate", "Check for updates but let me choose whether to download and install them")]
        Allow = 0,

        [Localized("globalCaptionDisallowUpdate", "Never check for updates")]
        Disallow,

        [Localized("globalCaptionAutoUpdate", "Install updates automatically")]
        Auto,
    }
}
