/*
 * Code-behind for the standalone client information activation control; it only loads the XAML
 * layout, and exceptions from InitializeComponent are not caught here.
 */
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Mui;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for ClientInfoStandaloneActivationControl.xaml
    /// </summary>
    public partial class ClientInfoStandaloneActivationControl : UserControl
    {
        public ClientInfoStandaloneActivationControl()
        {
            this.InitializeComponent();
        }
    }
}
