using System.Windows.Controls;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// Help and support (HelpAndSupportViewModel): links, support form, request sent.
    /// </summary>
    public partial class HelpAndSupportView : UserControl
    {
        public HelpAndSupportView()
        {
            InitializeComponent();
        }
    }
}
