/*
 * Code-behind for the available-checkouts view; it adds no logic beyond loading its XAML layout,
 * and exceptions from InitializeComponent are not caught.
 */
using Valdanix.DrareVan.Activation.NLM;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for AvailableCheckoutsControl.xaml
    /// </summary>
    public partial class AvailableCheckoutsView : UserControl
    {
        public AvailableCheckoutsView()
        {
            this.InitializeComponent();
        }

    }
}
