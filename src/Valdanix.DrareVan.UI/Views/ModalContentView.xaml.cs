using System.Windows.Controls;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// The Dock's modal dialogs (ModalContentViewModel): one template for each ModalContentWindowType.
    /// </summary>
    public partial class ModalContentView : UserControl
    {
        public ModalContentView()
        {
            InitializeComponent();
        }
    }
}
