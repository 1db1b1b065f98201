using System.Windows.Controls;
using System.Windows.Navigation;
using Valdanix.DrareVan.Services.Logger;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// Welcome pages, or the critical Dock update (WelcomeViewModel).
    /// </summary>
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A page that cannot be loaded (no connection) is logged; unhandled it would be thrown in Revit.
        /// </summary>
        private void Frame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            LoggerInternal.WriteLine("ErrId:73123f73690344e6a207c962693a2095" + "\nUnexpected error occurred", e.Exception);
            e.Handled = true;
        }
    }
}
