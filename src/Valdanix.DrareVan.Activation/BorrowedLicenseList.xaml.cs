/*
 * Code-behind for the borrowed license list; it only loads its XAML layout, and load errors
 * propagate to the creator.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for CurrentCheckoutControl.xaml
    /// </summary>
    public partial class BorrowedLicenseList : UserControl
    {
        public BorrowedLicenseList()
        {
            InitializeComponent();
        }
    }
}
