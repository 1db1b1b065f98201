/*
 * Builds the NLM view from XAML; if InitializeComponent throws, the exception and an error id are
 * handed to LoggerInternal.WriteLine and the constructor still returns, so the view may show only
 * part of its content.
 */
using Valdanix.DrareVan.Activation.NLM;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for NLMControl.xaml
    /// </summary>
    public partial class NLMView : UserControl
    {
        public NLMView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:892149b4-4a32-406e-9fdf-31807802cbfe\nUnexpected error occurred", e);
            }
        }

    }
}
