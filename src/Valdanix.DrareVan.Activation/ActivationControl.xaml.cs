/*
 * Builds the activation control from its XAML; if InitializeComponent throws, the exception and an
 * error id go to LoggerInternal.WriteLine and construction still completes, possibly with a partly
 * loaded control.
 */
using System;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Interaction logic for ActivationControl.xaml
    /// </summary>
    public partial class ActivationControl : UserControl
    {
        public ActivationControl()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:7fa353854c4c4117b2a87e719f593dac\nUnexpected error occurred", e);
            }
        }
    }
}
