/*
 * Decides a Visibility from a ProductModel's ActivationStatus, LicenseType and
 * ProductCommerceType, with each boolean flag enabling one rule. The rules run in the order
 * written and most assign visibility outright, so when several flags are set the last rule that
 * runs wins. The exception is ByLicenseType, which returns Visible at once for most products and
 * keeps the later rules from running. A value that is not a ProductModel, or no flag set at all,
 * yields Collapsed, while null yields null.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    using Valdanix.DrareVan.Models;

    public class LicenseTypeToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public bool Inverse { get; set; }

        public bool ByActivationStatus { get; set; }

        public bool ByLicenseType { get; set; }

        public bool VisibleIfNetwork { get; set; }

        public bool VisibleIfMaintenance { get; set; }

        public bool VisibleIfMaintenanceAndNotNetwork { get; set; }

        public bool IsValidityTextOnTheSide { get; set; }

        public bool IsValidityTextBelow { get; set; }

        public bool IsVisibleIfActivated { get; set; }

        public bool NotVisibleIfThirdPartyOfFree { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var visibility = Visibility.Collapsed;

            ProductModel p = value as ProductModel;

            if (p != null)
            {
                if (this.ByActivationStatus)
                {
                    // This branch covers products with a paid, current activation. It excludes
                    // FreeTool, InTrial and Expired statuses and the maintenance commerce type.
                    if (p.ActivationStatus != AppActivationStatus.FreeTool && p.ActivationStatus != AppActivationStatus.InTrial
                        && p.ProductCommerceType != AppCommercialType.maintenance && p.ActivationStatus != AppActivationStatus.Expired)
                    {
                        // Inside that branch the element shows unless the commerce type is
                        // network, but an accessServer license shows even then. For example,
                        // network with accessServer gives Visible, while network with any other
                        // license stays Collapsed.
                        if (p.ProductCommerceType != AppCommercialType.network)
                            visibility = Visibility.Visible;

                        if (p.LicenseType == LicenseType.accessServer)
                            visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Free, trial, expired or maintenance products show only when their
                        // license is accessServer.
                        if (p.LicenseType == LicenseType.accessServer)
                            visibility = Visibility.Visible;
                        else visibility = Visibility.Collapsed;
                    }
                }

                if (this.ByLicenseType)
                {
                    // A non-free accessServer product is collapsed unless its commerce type is
                    // network, in which case the earlier value stands. Every other product returns
                    // Visible immediately, skipping all later rules.
                    if (p.LicenseType == LicenseType.accessServer && p.ActivationStatus != AppActivationStatus.FreeTool)
                    {
                        if(p.ProductCommerceType != AppCommercialType.network)
                            visibility = Visibility.Collapsed;
                    }
                    else return Visibility.Visible;                        
                }

                if(this.VisibleIfNetwork)
                {                    
                    // Visible for an accessServer license that is not FreeTool.
                    // VisibleIfMaintenance below applies the same test.
                    if(p.LicenseType == LicenseType.accessServer && p.ActivationStatus != AppActivationStatus.FreeTool)
                    {
                        visibility = Visibility.Visible;
                    }                        
                    else visibility = Visibility.Collapsed;
                }

                if (this.VisibleIfMaintenance)
                {
                    if (p.LicenseType == LicenseType.accessServer && p.ActivationStatus != AppActivationStatus.FreeTool)
                    {
                        visibility = Visibility.Visible;                        
                    }
                    else visibility = Visibility.Collapsed;
                }

                if (this.VisibleIfMaintenanceAndNotNetwork)
                {
                    // Visible only for Perpetual activation on a license other than accessServer.
                    if (p.LicenseType != LicenseType.accessServer && p.ActivationStatus == AppActivationStatus.Perpetual)
                    {
                        visibility = Visibility.Visible;                        
                    }
                    else visibility = Visibility.Collapsed;
                }

                if (this.IsValidityTextOnTheSide)
                {
                    // For example, InTrial with a subscription license gives Visible, and
                    // Perpetual with accessServer gives Visible. FreeTool always gives Collapsed.
                    if (p.ActivationStatus != AppActivationStatus.FreeTool
                        && (p.LicenseType == LicenseType.accessServer || p.ActivationStatus == AppActivationStatus.InTrial)
                        )
                    {
                        visibility = Visibility.Visible;
                    }
                    else visibility = Visibility.Collapsed;

                }

                if (this.IsValidityTextBelow)
                {
                    // Visible for a subscription license whose status is not free, trial or
                    // non-activated, so an Expired subscription passes.
                    if (p.LicenseType == LicenseType.subscription
                        && p.ActivationStatus != AppActivationStatus.FreeTool
                        && p.ActivationStatus != AppActivationStatus.InTrial
                        && p.ActivationStatus != AppActivationStatus.NonActivated)
                    {
                        visibility = Visibility.Visible;
                    }
                    else visibility = Visibility.Collapsed;
                }

                if (this.IsVisibleIfActivated)
                {
                    if ((p.LicenseType == LicenseType.subscription || p.LicenseType == LicenseType.accessServer) && p.ActivationStatus != AppActivationStatus.FreeTool)
                    {
                        visibility = Visibility.Visible;
                    }
                    else visibility = Visibility.Collapsed;
                }

                if (this.NotVisibleIfThirdPartyOfFree)
                {
                    if (p.ActivationStatus == AppActivationStatus.ThirdPartyLicense || p.ActivationStatus == AppActivationStatus.FreeTool)
                    {
                        // This is the only rule that yields Hidden, so the element keeps its
                        // layout space instead of collapsing.
                        visibility = Visibility.Hidden;
                    }
                    else visibility = Visibility.Visible;
                }

            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
}
}
