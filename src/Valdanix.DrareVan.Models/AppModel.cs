/*
 * Represents one app that the dock can list, install, activate and load into Revit. It is filled
 * from either an AppStore.json app description or a product model, and the settable state fields
 * then raise property-change notifications through ModelBase so bound views refresh. Derived
 * members combine install status, activation status, license type and menu presence into the
 * answers the UI needs, such as FeatureState, IsInstalled and IsAppActivated. LoadAssembly reuses
 * an assembly already loaded in the current AppDomain before loading the one at AssemblyLocation,
 * and caches the result in Assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.AppApi.Models.Menu;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Models.DTO;
using Ac.Dock.AppRemover.Model;

namespace Valdanix.DrareVan.Models
{
    public class AppModel : ModelBase
    {
        #region public

        /// <summary>
        /// Lists of product and product-group identifiers, matched through AppShortNameInternal;
        /// they start empty rather than null so callers can add to them without a check.
        /// </summary>
        public List<string> BelongsToProducts { get; set; } = new List<string>();
        public List<string> BelongsToProductGroups { get; set; } = new List<string>();

        public AppModel()
        {

        }
        /// <summary>
        /// Defaults to true, so a new app is shown in the app window until hidden; the other flags
        /// below start false.
        /// </summary>
        private bool _isVisibleInAppWindow = true;

        private bool _needsRestart;
        private bool _createRevitToolbar;
        private AppStoreStatus _appInstallStatus;
        private AppActivationStatus _activationStatus;
        private LicenseType _licenseType;
        private bool _isVisibleInRevitRibbon;
        private AppDescription _appDescription;
        private ProductModel _productModel;
        private string _guid;

        // create AppModel from app description in AppStore.json
        public AppModel(AppDescription appDescription)
        {
            if (appDescription == null)
            {
                throw new ArgumentNullException();
            }

            // The description is stored as well as copied, and every listed value is taken over
            // unchanged except the commerce type, which is parsed below.
            _appDescription = appDescription;
            Guid = _appDescription.AppGUID; 
            Name = _appDescription.AppName;
            AppShortName = _appDescription.AppShortName;
            Status = _appDescription.Status;
            Version = _appDescription.Version;           
            Date = _appDescription.Date;
            RevitVersion = _appDescription.RevitVersion;
            AboutProductUrl = _appDescription.AboutProductUrl;
            InstallerUrl = _appDescription.InstallerUrl;
            IconUrl = _appDescription.IconUrl;
            BuyAppUrl = _appDescription.BuyAppUrl;
            WhatsNewUrl = _appDescription.WhatsNewUrl;
            HelpUrl = _appDescription.HelpUrl;
            Description = _appDescription.Description;

            // The match is exact and case-sensitive: "Free" gives Free, "Commercial" gives
            // Commercial, and any other text, including "free", an empty string or null, falls
            // through to ThirdPartyActivation.
            if(_appDescription.AppCommerceType == "Free")
            {
                AppCommerceType = AppCommercialType.Free;
            }
            else if(_appDescription.AppCommerceType == "Commercial")
            {
                AppCommerceType = AppCommercialType.Commercial;
            }
            else
            {
                AppCommerceType = AppCommercialType.ThirdPartyActivation;
            }            

            RevitToolbarPanelName = _appDescription.RevitToolbarPanelName;
            RevitToolbarTabName = _appDescription.RevitToolbarTabName;
        }

        // create AppModel from product model

        public AppModel(ProductModel productModel)
        {
            // There is no null check here, unlike the other constructor, so productModel and its
            // Name must be non-null or the TrimEnd below throws.
            _productModel = productModel;
            Guid = _productModel.Guid;
            Name = _productModel.Name;
            // Only trailing space characters are removed; "Tool  " becomes "Tool", while leading
            // spaces and trailing tabs stay.
            Name = Name.TrimEnd(' ');
            AppShortName = _productModel.AppShortName;           
            Version = _productModel.Version;
            Date = _productModel.Date;            
            AboutProductUrl = _productModel.AboutProductUrl;
            InstallerUrl = _productModel.InstallerUrl;
            IconUrl = productModel.IconUrl;            
            BuyAppUrl = _productModel.BuyAppUrl;
            WhatsNewUrl = _productModel.WhatsNewUrl;
            HelpUrl = _productModel.HelpUrl;
            Description = _productModel.Description;
            AppCommerceType = _productModel.ProductCommerceType;
            Changelog = _productModel.Changelog;
            ChangeLogUrl = _productModel.ChangeLogUrl;           
            ShortDescription = _productModel.ShortDescription;
            Code = _productModel.Code;
            RevitToolbarPanelName = _productModel.RevitToolbarPanelName;
            RevitToolbarTabName = _productModel.RevitToolbarTabName;
            TrialType = _productModel.TrialType;
            Size = _productModel.Size;
            VersionHash = _productModel.VersionHash;
            VideoUrl = _productModel.VideoUrl;
            // The Revit version comes from the registry constant for the running Revit rather than
            // from the product model.
            RevitVersion = RegistyConstants.CurrentRevitVersion;

            IsRoot = _productModel.IsRootProduct;
        }

        public string Guid
        {
            // Whatever case is stored, reads return lowercase, so "ABC-1" is read back as "abc-1"
            // and comparisons against this value see the lowercase form; a null GUID reads as
            // null.
            get => _guid?.ToLower();
            set
            {
                _guid = value;
            }
        }
        public string Name { get; set; }
        public bool IsRoot { get; set; }

        private bool _isSelectedForInstall;

        /// <summary>
        /// Changes raise a notification so a bound install checkbox stays in step; the setter
        /// notifies even when the value is unchanged.
        /// </summary>
        public bool IsSelectedForInstall
        {
            get => _isSelectedForInstall;
            set
            {
                _isSelectedForInstall = value;
                OnPropertyChanged("IsSelectedForInstall");
            }
        }

        public string AppShortName { get; set; }

        // used to find app guid in BelongsToProducts and BelongsToProductGroups lists
        [XmlIgnore]
        public string AppShortNameInternal
        {
            // Lowercase copy of AppShortName, null when AppShortName is null; XmlIgnore keeps it
            // out of XML serialization because it is fully derived.
            get => AppShortName?.ToLower();
        }

        public string Status { get; set; }
        public string IconUrl { get; set; }
        public string Version { get; set; }
        public string VersionHash { get; set; }
        public string Date { get; set; }
        public string RevitVersion { get; set; }
        public string AboutProductUrl { get; set; }
        public string InstallerUrl { get; set; }
        public string VideoUrl { get; set; }
        public string BuyAppUrl { get; set; }
        public string WhatsNewUrl { get; set; }
        public string HelpUrl { get; set; }
        public string Changelog { get; set; }

        public string ChangelogList { get; set; }

        public string ChangeLogUrl { get; set; }

        public string ShortDescription { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string AssemblyName { get; set; }

        // location to file .dll
        public string AssemblyLocation { get; set; }
        
        /// <summary>
        /// This and the plain auto-properties around it raise no change notification, so a view
        /// bound to them does not refresh when they are reassigned.
        /// </summary>
        public bool RecentlyInstalled { get; set; }
        public double Size { get; set; }

        public string UpdateShortDescription { get; set; }
        public string TempInstallLocation { get; set; }
        public string InstallPathFinal { get; set; }
        public string AppConfigLocation { get; set; }
        public string ClassName { get; set; }
        public string IconLocation { get; set; }
        public bool Uninstall { get; set; }
        public DocableMenu Menu { get; set; }
        public string RevitToolbarPanelName { get; set; }
        public string RevitToolbarTabName { get; set; }
        public string AppInstallerLocation { get; set; }

        /// <summary>
        /// Notifying property: bound views hide or show the app as soon as this is set.
        /// </summary>
        public bool IsVisibleInAppWindow
        {
            get => _isVisibleInAppWindow;
            set
            {
                _isVisibleInAppWindow = value;
                OnPropertyChanged("IsVisibleInAppWindow");
            }
        }

        // loaded assembly .dll
        public Assembly Assembly { get; set; }

        /// <summary>
        /// Notifies on every set so the option to build a Revit toolbar for this app refreshes in
        /// bound views.
        /// </summary>
        public bool CreateRevitToolbar
        {
            get => _createRevitToolbar;
            set
            {
                _createRevitToolbar = value;
                OnPropertyChanged("CreateRevitToolbar");
            }
        }

        // application activation status
        public AppActivationStatus ActivationStatus
        {
            get => _activationStatus;
            set
            {
                _activationStatus = value;
                OnPropertyChanged("ActivationStatus");
            }
        }

        // application license type - Trial, Subscription or Network
        public LicenseType LicenseType
        {
            get => _licenseType;
            set
            {
                _licenseType = value;
                OnPropertyChanged("LicenseType");
            }
        }        

        // installation status in dock
        public AppStoreStatus AppInstallStatus
        {
            get => _appInstallStatus;
            set
            {
                _appInstallStatus = value;
                OnPropertyChanged("AppInstallStatus");
            }
        }

        // app commerce type - Free or paid
        public AppCommercialType AppCommerceType { get; set; }
        public TrialType TrialType { get; set; }

        /// <summary>
        /// Notifies on every set so a bound view reflects whether the app shows in the Revit
        /// ribbon.
        /// </summary>
        public bool IsVisibleInRevitRibbon
        {
            get => _isVisibleInRevitRibbon;
            set
            {
                _isVisibleInRevitRibbon = value;
                OnPropertyChanged("IsVisibleInRevitRibbon");
            }
        }
        public DateTime ValidUntil { get; set; }
        public DateTime MaintenanceValidUntil { get; set; }
        public string ActiveLicenseKey { get; set; }

        // app folder (application install path + app short name)
        public string AppLocation
        {
            // Every occurrence of "AppConfig.xml" is removed, so "C:\Apps\Tool\AppConfig.xml"
            // gives "C:\Apps\Tool\" with the trailing separator kept; a null config location
            // yields null.
            get
            {
                // remove path to AppConfig.xml
               return AppConfigLocation?.Replace("AppConfig.xml", "");
               
            }
        }

        public bool IsAppActivated
        {
            get
            {
                // Any status other than NotActivated or Expired counts as activated, and a network
                // license counts regardless of status; for example Expired with NetworkLicense
                // gives true.
                return (ActivationStatus != AppActivationStatus.NotActivated && ActivationStatus != AppActivationStatus.Expired) || LicenseType == LicenseType.NetworkLicense;
            }
        }

        [XmlIgnore]
        public FeatureStateEnum FeatureState
        {
            get
            {
                // The state starts at Installed and is only replaced when one of the checks below
                // matches.
                var state =  FeatureStateEnum.Installed;

                // The HolixaForRevit app is judged solely by whether its external tool is
                // installed, ignoring install and activation status.
                if(Guid == AppGuid.HolixaForRevit)
                {
                    if (ExternalToolExtension.IsHolixaVELRIVIAExternalInstalled())
                    {
                        state = FeatureStateEnum.AvailableInRibbon;
                    }
                    else
                    {
                        state = FeatureStateEnum.NotInstalled;
                    }
                }
                else
                {
                    // The checks run in order and the first match wins, so an app on the PC with
                    // no Menu reports AvailableInRibbon even if it is not activated or expired.
                    if (AppInstallStatus == AppStoreStatus.NotInstalledOnPc)
                    {
                        state = FeatureStateEnum.NotInstalled;
                    }
                    else if (Menu == null)
                    {
                        state = FeatureStateEnum.AvailableInRibbon;
                    }
                    else if(ActivationStatus == AppActivationStatus.NotActivated || ActivationStatus == AppActivationStatus.Expired)
                    {
                        state = FeatureStateEnum.NotActivated;
                    }
                }
                
                return state;
            }
        }

       
        public bool IsAppTrial()
        {
            return ActivationStatus == AppActivationStatus.Trial;
        }
        public bool IsAppTrialOrActivated()
        {
            return IsAppActivated || IsAppTrial();
        }

        public bool IsInstalled()
        {
            // Because && binds tighter than ||, this reads as (not marked for uninstall and status
            // is latest or needs-update) or (HolixaForRevit with its external tool installed), so
            // the Holixa case holds even when Uninstall is true.
            return Uninstall == false && (AppInstallStatus == AppStoreStatus.InstalledOnPcLatest || AppInstallStatus == AppStoreStatus.InstalledOnPcNeedsUpdate) || (Guid == AppGuid.HolixaForRevit && ExternalToolExtension.IsHolixaVELRIVIAExternalInstalled());
        }

        public bool NeedsUpdate()
        {
            return AppInstallStatus == AppStoreStatus.InstalledOnPcNeedsUpdate;
        }

        public bool IsFree()
        {
            return AppCommerceType == AppCommercialType.Free;
        }

        public bool CanBeInstalled()
        {
            // True for every status except InstalledOnPcLatest, including
            // InstalledOnPcNeedsUpdate, so an outdated install can be installed over.
            return AppInstallStatus != AppStoreStatus.InstalledOnPcLatest;
        }

        public bool NeedsRestart
        {
            get
            {
                return _needsRestart;
            }
            set
            {
                _needsRestart = value;
                OnPropertyChanged("NeedsRestart");
            }
        }

        /// <summary>
        /// Returns null when AssemblyLocation is blank or loading fails, and always overwrites the
        /// Assembly property with that result, clearing any earlier value.
        /// </summary>
        public Assembly LoadAssembly()
        {
            Assembly asm = null;

            if (!string.IsNullOrWhiteSpace(AssemblyLocation))
            {
                // AssemblyName must be set whenever AssemblyLocation is, because Replace is called
                // on it; "Tool.dll" becomes "Tool" to match loaded assembly simple names.
                asm = GetAssemblyByName(AssemblyName.Replace(".dll", ""));

                if (asm == null)
                {
                    try
                    {
                        // Only reached when no assembly with that simple name is already loaded,
                        // so the same app is not loaded twice into the domain; load errors are
                        // swallowed and give null.
                        asm = Assembly.LoadFrom(AssemblyLocation);
                    }
                    catch
                    {
                        asm = null;
                    }
                }
            }

            Assembly = asm;
            return asm;
        }

        private Assembly GetAssemblyByName(string name)
        {
            try
            {
                // SingleOrDefault throws when two loaded assemblies share the name; the catch
                // turns that into null, so LoadAssembly then falls back to LoadFrom.
                return AppDomain.CurrentDomain.GetAssemblies().
                SingleOrDefault(assembly => assembly.GetName().Name == name);
            }
            catch
            {

            }

            return null;
        }

        public override string ToString()
        {
            return $"Name - {Name}, AppShortName - {AppShortName}, Guid - {Guid}, Url - {InstallerUrl}";
        }

        #endregion
    }
}
