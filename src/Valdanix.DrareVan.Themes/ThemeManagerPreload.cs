/*
 * Defines an empty class; constructing it runs nothing and sets no state.
 */
using Valdanix.MsiAppInstaller;

namespace Valdanix.DrareVan.Themes
{
    public class ThemeManagerPreload
    {
        public ThemeManagerPreload()
        {
        }
    }
}
