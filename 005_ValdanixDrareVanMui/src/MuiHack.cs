using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Ac;

namespace Valdanix.DrareVan.Mui
{
    public class MuiHack
    {
    }
}
