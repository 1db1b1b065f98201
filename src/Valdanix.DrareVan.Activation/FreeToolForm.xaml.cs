/*
 * Code-behind for the free tool form; it only loads the XAML layout, and load exceptions propagate
 * to the creator.
 */
using Valdanix.DrareVan.Mui;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for FreeToolForm.xaml
    /// </summary>
    public partial class FreeToolForm : UserControl
    {
        public FreeToolForm()
        {
            this.InitializeComponent();
        }
    }
}
