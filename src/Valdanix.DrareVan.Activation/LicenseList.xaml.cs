/*
 * Builds the license list control from XAML, catching any exception from InitializeComponent and
 * passing it with an error id to LoggerInternal.WriteLine, so construction continues and the
 * control may be only partly loaded.
 */
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for LicenseList.xaml
    /// </summary>
    public partial class LicenseList : UserControl
    {
        public LicenseList()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:cbad2870047c430cb9515984a56989b2\nUnexpected error occurred", e);
            }

        }


    }
}
