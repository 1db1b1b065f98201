/*
 * Code-behind for the client information control; the constructor only loads the XAML layout and
 * adds no logic, so an exception from InitializeComponent reaches the caller.
 */
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for ClientInfoControl.xaml
    /// </summary>
    public partial class ClientInfoControl : UserControl
    {
        public ClientInfoControl()
        {
            this.InitializeComponent();
        }

    }
}
