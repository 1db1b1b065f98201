using System.Windows.Controls;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// All tools / my tools (AppsViewModel).
    /// </summary>
    public partial class AppsView : UserControl
    {
        public AppsView()
        {
            InitializeComponent();
        }
    }
}
