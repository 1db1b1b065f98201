using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for ActivationField.xaml
    /// </summary>
    public partial class ActivationField : UserControl
    {
        /// <summary>
        /// Only builds the tree from ActivationField.xaml; a load failure escapes the constructor.
        /// </summary>
        public ActivationField() => InitializeComponent();
    }
}
