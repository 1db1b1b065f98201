using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.DTO;
using Valdanix.DrareVan.Models.ExtensionMethods;

namespace Valdanix.DrareVan.Models
{
    /// <summary>
    /// A store item: a product (a Revit tool made of apps, <see cref="Features"/>) or a product group
    /// (<see cref="Products"/>), with its licence and install state.
    /// </summary>
    public class ProductModel : ModelBase
    {
        #region Nested types

        public enum IconType
        {
            BigAppIcon,
            SmallAppIcon,
            RegularIcon
        }

        #endregion

        #region Fields

        private string _guid;
        private AppActivationStatus _activationStatus;
        private LicenseType _licenseType;
        private DateTime _validUntil;
        private DateTime _maintenanceValidUntil;

        #endregion

        #region Constructors

        public ProductModel()
        {
        }

        /// <summary>
        /// Creates the product from its description in the AppStore source.
        /// Features and Products stay empty: the repository fills them from the GUID lists.
        /// </summary>
        public ProductModel(ProductDescription productDescription)
        {
            if (productDescription == null)
            {
                throw new ArgumentNullException(nameof(productDescription));
            }

            Guid = productDescription.Guid;
            Name = productDescription.Name;
            AppShortName = productDescription.AppShortName;
            Type = ParseEnum(productDescription.Type, ProductType.App);
            Description = productDescription.Description;
            ShortDescription = productDescription.ShortDescription;
            Version = productDescription.Version;
            VersionHash = productDescription.VersionHash;
            Date = productDescription.Date;
            IconUrl = productDescription.IconUrl;
            InstallerUrl = productDescription.InstallerUrl;
            BuyAppUrl = productDescription.BuyAppUrl;
            WhatsNewUrl = productDescription.WhatsNewUrl;
            HelpUrl = productDescription.HelpUrl;
            AboutProductUrl = productDescription.AboutProductUrl;
            VideoUrl = productDescription.VideoUrl;
            ChangeLogUrl = productDescription.ChangeLogUrl;
            Changelog = productDescription.Changelog;
            Code = productDescription.Code;
            RevitToolbarTabName = productDescription.RevitToolbarTabName;
            RevitToolbarPanelName = productDescription.RevitToolbarPanelName;
            // same rule as AppModel(AppDescription): neither free nor a known type is third party
            ProductCommerceType = ParseEnum(productDescription.ProductCommerceType, AppCommercialType.ThirdPartyActivation);
            TrialType = ParseEnum(productDescription.TrialType, TrialType.Free);
            IsRootProduct = bool.TryParse(productDescription.IsRootProduct, out bool isRoot) && isRoot;
            Hiden = bool.TryParse(productDescription.Hidden, out bool hidden) && hidden;
            Size = ConvertToMb(productDescription.Size);
            InstallByDefault = productDescription.InstallByDefault?.Select(g => g?.ToLower()).ToList() ?? new List<string>();
        }

        #endregion

        #region Identity

        public string Guid
        {
            get => _guid?.ToLower();
            set => _guid = value;
        }

        public string Name { get; set; }
        public string AppShortName { get; set; }

        // used to compare with licence features
        [XmlIgnore]
        public string AppShortNameInternal => AppShortName?.ToLower();

        public ProductType Type { get; set; }

        #endregion

        #region Content

        /// <summary>Apps of this product.</summary>
        public List<AppModel> Features { get; set; } = new List<AppModel>();

        /// <summary>Apps of this product that need a licence (neither free nor third party).</summary>
        public List<AppModel> FeaturesCommercial => Features.FindAll(f => f.AppCommerceType != AppCommercialType.Free
            && f.AppCommerceType != AppCommercialType.ThirdPartyActivation);

        /// <summary>Products of this product group.</summary>
        public List<ProductModel> Products { get; set; } = new List<ProductModel>();

        /// <summary>GUIDs (lower case) of the apps installed by default with this product.</summary>
        public List<string> InstallByDefault { get; set; } = new List<string>();

        /// <summary>Groups this product belongs to.</summary>
        public List<ProductModel> ProductGroups { get; set; } = new List<ProductModel>();

        #endregion

        #region Licence state

        public AppActivationStatus ActivationStatus
        {
            get => _activationStatus;
            set
            {
                _activationStatus = value;
                OnPropertyChanged();
            }
        }

        public LicenseType LicenseType
        {
            get => _licenseType;
            set
            {
                _licenseType = value;
                OnPropertyChanged();
            }
        }

        public DateTime ValidUntil
        {
            get => _validUntil;
            set
            {
                _validUntil = value;
                OnPropertyChanged();
            }
        }

        public DateTime MaintenanceValidUntil
        {
            get => _maintenanceValidUntil;
            set
            {
                _maintenanceValidUntil = value;
                OnPropertyChanged();
            }
        }

        public string ThirdPartyCustomLicenseTranslationKey { get; set; }

        #endregion

        #region Store data

        public AppCommercialType ProductCommerceType { get; set; }
        public TrialType TrialType { get; set; }
        public bool IsRootProduct { get; set; }
        public bool Hiden { get; set; }
        public double Size { get; set; }
        public string Version { get; set; }
        public string VersionHash { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }
        public string ShortDescription { get; set; }
        public string IconUrl { get; set; }
        public string IconLocation { get; set; }
        public IconType Icon { get; } = IconType.RegularIcon;
        public string InstallerUrl { get; set; }
        public string BuyAppUrl { get; set; }
        public string WhatsNewUrl { get; set; }
        public string HelpUrl { get; set; }
        public string AboutProductUrl { get; set; }
        public string VideoUrl { get; set; }
        public string Changelog { get; set; }
        public string ChangelogList { get; set; }
        public string ChangeLogUrl { get; set; }
        public string Code { get; set; }
        public string RevitToolbarTabName { get; set; }
        public string RevitToolbarPanelName { get; set; }

        #endregion

        #region Rules

        /// <summary>A product is installed when one of its apps is; a group when one of its products is.</summary>
        public bool IsInstalled()
        {
            return Features.Any(f => f.IsInstalled()) || Products.Any(p => p.IsInstalled());
        }

        /// <summary>Any app of the product or of its products is installed.</summary>
        public bool IsAnyInstalled()
        {
            return this.GetSingleApps().Any(a => a.IsInstalled());
        }

        /// <summary>An installed app of the product or of its products has a newer version.</summary>
        public bool NeedsUpdate()
        {
            return this.GetSingleApps().Any(a => a.NeedsUpdate());
        }

        public bool IsFree()
        {
            return ProductCommerceType == AppCommercialType.Free;
        }

        /// <summary>The product itself carries an activation (same rule as <see cref="AppModel.IsAppActivated"/>; a free tool carries none).</summary>
        public bool IsProductActivated()
        {
            return (ActivationStatus != AppActivationStatus.NotActivated && ActivationStatus != AppActivationStatus.Expired && ActivationStatus != AppActivationStatus.Free)
                || LicenseType == LicenseType.Network;
        }

        /// <summary>The product or one of its licensed apps is activated.</summary>
        public bool IsAnyActivated()
        {
            return IsProductActivated() || this.GetSingleApps(onlyCommercial: true).Any(a => a.IsAppActivated);
        }

        public bool IsActivatedAndInstalled()
        {
            return IsAnyActivated() && IsInstalled();
        }

        /// <summary>The product or one of its apps runs on a network licence (also a borrowed one).</summary>
        public bool IsNetworkLicense()
        {
            return IsNetwork(LicenseType) || this.GetSingleApps().Any(a => IsNetwork(a.LicenseType));
        }

        public bool IsStandAloneLicense()
        {
            return LicenseType == LicenseType.Standalone || this.GetSingleApps().Any(a => a.LicenseType == LicenseType.Standalone);
        }

        public bool IsRecentlyInstalled()
        {
            return this.GetSingleApps().Any(a => a.RecentlyInstalled);
        }

        public ProductModel ShallowCopy()
        {
            return (ProductModel)MemberwiseClone();
        }

        #endregion

        #region Static helpers

        /// <summary>Size in MB as written in the AppStore source ("12.5"); 0 when not a number.</summary>
        public static double ConvertToMb(string size)
        {
            if (string.IsNullOrWhiteSpace(size))
            {
                return 0;
            }

            string number = new string(size.Trim().TakeWhile(c => char.IsDigit(c) || c == '.' || c == ',').ToArray()).Replace(',', '.');
            return double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double mb) ? mb : 0;
        }

        /// <summary>Local date of a Unix time stamp in seconds; DateTime.MinValue when not a number.</summary>
        public static DateTime ConvertUnixTimeStampToDate(string unixTimeStamp)
        {
            if (!double.TryParse(unixTimeStamp, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
            {
                return DateTime.MinValue;
            }

            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }

        private static bool IsNetwork(LicenseType licenseType)
        {
            return licenseType == LicenseType.Network || licenseType == LicenseType.NetworkProduct
                || licenseType == LicenseType.NetworkService || licenseType == LicenseType.Borrowed;
        }

        private static T ParseEnum<T>(string value, T defaultValue) where T : struct
        {
            return Enum.TryParse(value?.Replace(" ", ""), true, out T result) ? result : defaultValue;
        }

        #endregion

        public override string ToString()
        {
            return $"Name - {Name}, AppShortName - {AppShortName}, Guid - {Guid}, Type - {Type}";
        }
    }
}
