/*
 * Only loads the advanced options layout from XAML; an exception from InitializeComponent is not
 * caught and reaches whoever creates the control.
 */
using Valdanix.DrareVan.Mui;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for AdvancedOptionsControl.xaml
    /// </summary>
    public partial class AdvancedOptionsControl : UserControl
    {
        public AdvancedOptionsControl()
        {
            InitializeComponent();
        }
    }
}
