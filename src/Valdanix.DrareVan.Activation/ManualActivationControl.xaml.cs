/*
 * Code-behind for the manual activation control; it only loads its XAML layout, and exceptions
 * from InitializeComponent reach the creator.
 */
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for ManualActivationControl.xaml
    /// </summary>
    public partial class ManualActivationControl : UserControl
    {
        public ManualActivationControl()
        {
            InitializeComponent();
        }
    }
}
