using System.Windows.Controls;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// A notification (INotificationViewModel) with up to two buttons.
    /// </summary>
    public partial class NotificationView : UserControl
    {
        public NotificationView()
        {
            InitializeComponent();
        }
    }
}
