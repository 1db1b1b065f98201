using System.Windows.Controls;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// The news feed (NewsFeedViewModel).
    /// </summary>
    public partial class NewsFeedView : UserControl
    {
        public NewsFeedView()
        {
            InitializeComponent();
        }
    }
}
