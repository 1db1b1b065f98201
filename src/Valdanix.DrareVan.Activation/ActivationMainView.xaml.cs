/*
 * Code-behind for a WPF user control whose constructor builds the XAML-defined UI and logs, rather
 * than propagates, any exception thrown while doing so.
 */
using System;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for ActivationMainView.xaml
    /// </summary>
    public partial class ActivationMainView : UserControl
    {
        public ActivationMainView()
        {
            try
            {
                InitializeComponent();
            }
            catch(Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:c1aff701828647ee9c79643f4c4a5836\n" + "Unexpected error occurred", ex);
            }
        }
    }
}
