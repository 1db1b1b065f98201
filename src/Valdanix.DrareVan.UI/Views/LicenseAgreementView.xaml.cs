using System.Windows.Controls;
using System.Windows.Navigation;
using Valdanix.DrareVan.Services.Logger;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// Licence agreement and metrics consent (LicenseAgreementViewModel).
    /// </summary>
    public partial class LicenseAgreementView : UserControl
    {
        public LicenseAgreementView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A page that cannot be loaded (no connection) is logged; unhandled it would be thrown in Revit.
        /// </summary>
        private void Frame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            LoggerInternal.WriteLine("ErrId:e778d8ad1b1f4442a1adac1e08a0c0ab" + "\nUnexpected error occurred", e.Exception);
            e.Handled = true;
        }
    }
}
