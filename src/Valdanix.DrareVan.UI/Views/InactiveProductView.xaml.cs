using System.Windows.Controls;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// A product not activated (InactiveProductViewModel): trial, activation, buy.
    /// </summary>
    public partial class InactiveProductView : UserControl
    {
        public InactiveProductView()
        {
            InitializeComponent();
        }
    }
}
