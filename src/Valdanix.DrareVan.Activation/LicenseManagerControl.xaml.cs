/*
 * Builds the license manager control from XAML and logs any InitializeComponent exception with an
 * error id instead of rethrowing it. This partial declaration names no base class, so the base
 * comes from the other part.
 */
using Valdanix.DrareVan.Models;
using System;
using System.Windows;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for LicenseManagerControl.xaml
    /// </summary>
    public partial class LicenseManagerControl
    {
        public LicenseManagerControl()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:62fde3be2da943238fa904bfe4376514\nUnexpected error occurred", e);
            }

        }
    }
}
