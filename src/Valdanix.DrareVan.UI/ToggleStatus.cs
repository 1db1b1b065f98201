/*
 * Show and Hidden are aliases sharing the values of On and Off.
 */
using System.ComponentModel.DataAnnotations;

namespace Valdanix.DrareVan.UI
{
    public enum ToggleStatus
    {
        On,
        Off,
        Show = On,
        Hidden = Off
    }
}
