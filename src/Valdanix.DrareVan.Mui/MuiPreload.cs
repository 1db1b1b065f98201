using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Ac;

namespace Valdanix.DrareVan.Mui
{
    /// <summary>
    /// Loads this assembly when the Dock starts (Start.OnStartup).
    /// </summary>
    public class MuiPreload
    {
    }
}
