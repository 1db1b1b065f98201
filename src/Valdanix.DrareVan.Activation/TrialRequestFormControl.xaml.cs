/*
 * Loads the trial request form from XAML and handles hyperlink navigation for it:
 * Hyperlink_OnRequestNavigate starts a process for an absolute link URI and marks the event
 * handled.
 */
using Valdanix.DrareVan.Mui;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for TrialRequestFormControl.xaml
    /// </summary>
    public partial class TrialRequestFormControl : UserControl
    {
        public TrialRequestFormControl()
        {
            this.InitializeComponent();

        }
        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Relative URIs are left alone and e.Handled stays false; any exception from
                // starting the process is swallowed, so a failed launch shows no error.
                if (e.Uri.IsAbsoluteUri)
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

    }
}
