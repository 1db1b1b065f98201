using System.Windows.Controls;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// The product page itself: features, their commands, install, licences, recent products.
    /// </summary>
    public partial class ProductPageView : UserControl
    {
        public ProductPageView()
        {
            InitializeComponent();
        }
    }
}
