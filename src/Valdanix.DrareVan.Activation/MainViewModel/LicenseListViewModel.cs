/*
 * Builds the list of activated licenses and lets the user select entries to install, uninstall or
 * deactivate the products they cover. LoadAllActiveLicenses runs on each ReloadLicenseListEvent
 * and rebuilds AllActiveLicenses from the activated-apps repository. It matches each license's
 * feature short names against the catalog in the all-apps repository, using maintenance info that
 * is either cached or fetched by web request. Each selection change recomputes
 * SelectedLicensesCount and _selectedProducts, which the command guards and actions read; the
 * actions only publish Prism events. UpdateProductActivationStatus copies status and expiry dates
 * from the built list onto a catalog product, so it depends on the list having been loaded first.
 */
using Ac;
using Ac.Licensing.Models;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.WebServices;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Valdanix.DrareVan.Activation.MainViewModel
{
	public class LicenseListViewModel : ModelBase, IViewModel, INotifyPropertyChanged
	{
		private IEventAggregator _eventAggregator;

		private ActivatedAppsRepository _activatedAppsRepository;

		private IAllAppsRepository _allAppsRepo;

		/// <summary>
		/// Kept equal to SelectedLicenses.Count by the collection-changed handler; every command
		/// guard first checks that it is above zero.
		/// </summary>
		private int _selectedLicensesCount;

		/// <summary>
		/// Set to true only by EnableItemSelection; DisableSelection and each Start method set it
		/// back to false.
		/// </summary>
		private bool _canSelectItems;

		/// <summary>
		/// Products covered by the current selection, rebuilt from scratch on every change to
		/// SelectedLicenses; the install and uninstall guards and actions read it.
		/// </summary>
		private List<ProductModel> _selectedProducts = new List<ProductModel>();

		/// <summary>
		/// Used when no product name can be resolved, and as the AppShortName of the products this
		/// class builds for a key.
		/// </summary>
		private string _defaultLicenseName = "Custom License";

		public Dispatcher ParentDispatcher { get; set; }

		public ObservableCollection<LicenseListItemModel> SelectedLicenses { get; set; }

		public ObservableCollection<LicenseListItemModel> AllActiveLicenses { get; set; }

		/// <summary>
		/// Licenses whose product is a product group; if enumeration throws, the getter returns an
		/// empty list, so callers never receive null.
		/// </summary>
		public List<LicenseListItemModel> AllActiveProductGroupsLicenses
		{
			get
			{
				try
				{
					List<LicenseListItemModel> allActiveLicenses = AllActiveLicenses.ToList();
					return allActiveLicenses.FindAll((LicenseListItemModel x) => x.ProductFull?.Type == ProductType.ProductGroup);
				}
				catch
				{
				}
				return new List<LicenseListItemModel>();
			}
		}

		public RelayCommandWithRS DeactivateCommand { get; }

		public ICommand EnableItemSelectionCommand { get; }

		public RelayCommand DisableSelectionCommand { get; }

		public RelayCommandWithRS InstallCommand { get; }

		public RelayCommandWithRS UninstallCommand { get; }

		public ICommand OpenProductDetailsCommand { get; }

		public int SelectedLicensesCount
		{
			get
			{
				return _selectedLicensesCount;
			}
			set
			{
				_selectedLicensesCount = value;
				OnPropertyChanged("SelectedLicensesCount");
			}
		}

		public bool CanSelectItems
		{
			get
			{
				return _canSelectItems;
			}
			set
			{
				_canSelectItems = value;
				OnPropertyChanged("CanSelectItems");
			}
		}

		/// <summary>
		/// Wires selection tracking and the commands and subscribes to the reload event; the list
		/// stays empty until that event is published or LoadAllActiveLicenses is called.
		/// </summary>
		public LicenseListViewModel(IEventAggregator eventAggregator, ActivatedAppsRepository activatedAppsRepo, IAllAppsRepository allAppsRepo)
		{
			_eventAggregator = eventAggregator;
			_activatedAppsRepository = activatedAppsRepo;
			_allAppsRepo = allAppsRepo;
			SelectedLicenses = new ObservableCollection<LicenseListItemModel>();
			AllActiveLicenses = new ObservableCollection<LicenseListItemModel>();
			SelectedLicenses.CollectionChanged += OnSelectedLicensesCollectionChanged;
			DeactivateCommand = new RelayCommandWithRS(StartDeactivation, CanDeactivate);
			InstallCommand = new RelayCommandWithRS(StartInstallation, CanInstall);
			UninstallCommand = new RelayCommandWithRS(StartUninstallation, CanUninstall);
			EnableItemSelectionCommand = new RelayCommand(EnableItemSelection);
			DisableSelectionCommand = new RelayCommand(DisableSelection);
			OpenProductDetailsCommand = new RelayCommand<LicenseListItemModel>(OpenProductDetails);
			// Assigns the field directly, so no PropertyChanged is raised during construction.
			_canSelectItems = false;
			_eventAggregator.GetEvent<ReloadLicenseListEvent>().Subscribe(LoadAllActiveLicenses);
		}

		/// <summary>
		/// Sends the clicked license and its product to whoever opens the details view; lic must
		/// not be null, because ProductFull is read from it.
		/// </summary>
		private void OpenProductDetails(LicenseListItemModel lic)
		{
			_eventAggregator.GetEvent<OpenProductDetailsFromActivationEvent>().Publish(new OpenProductDetailsFromActivationEventArgs
			{
				License = lic,
				Product = lic.ProductFull
			});
		}

		/// <summary>
		/// True only if something is selected and at least one covered product is installed with no
		/// feature flagged Uninstall.
		/// </summary>
		private bool CanUninstall(object obj)
		{
			if (SelectedLicensesCount > 0)
			{
				return _selectedProducts.Any((ProductModel a) => a.IsInstalled() && a.Features.All((AppModel f) => !f.Uninstall));
			}
			return false;
		}

		/// <summary>
		/// With two or more products it publishes the whole selected list; with one it looks up
		/// that product again by guid, name and short name. Through the command, the guard
		/// guarantees a non-empty list, so index 0 exists.
		/// </summary>
		private void StartUninstallation(object obj)
		{
			if (_selectedProducts.Count > 1)
			{
				_eventAggregator.GetEvent<UninstallMultipleProductsEvent>().Publish(new UninstallMultipleProductsEventArgs
				{
					ProductsToUninstall = _selectedProducts
				});
			}
			else
			{
				_eventAggregator.GetEvent<UninstallProductEvent>().Publish(new UninstallProductEventArgs
				{
					Product = _allAppsRepo.GetProductByName(_selectedProducts[0].Guid, _selectedProducts[0].Name, _selectedProducts[0].AppShortName)
				});
			}
			// Leaves selection mode but does not clear SelectedLicenses or _selectedProducts.
			CanSelectItems = false;
		}

		/// <summary>
		/// True when something is selected and at least one covered product is not installed.
		/// </summary>
		private bool CanInstall(object obj)
		{
			if (SelectedLicensesCount > 0)
			{
				return _selectedProducts.Any((ProductModel a) => !a.IsInstalled());
			}
			return false;
		}

		/// <summary>
		/// Same split as uninstall: two or more products send the list, while a single product is
		/// identified only by its name.
		/// </summary>
		private void StartInstallation(object obj)
		{
			if (_selectedProducts.Count > 1)
			{
				_eventAggregator.GetEvent<DownloadAndInstallMultipleProductsEvent>().Publish(new DownloadAndInstallMultipleProductsEventArgs
				{
					ProductsToInstall = _selectedProducts
				});
			}
			else
			{
				_eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(new DownloadAndInstallSingleProductEventArgs
				{
					ProductName = _selectedProducts[0].Name
				});
			}
			CanSelectItems = false;
		}

		/// <summary>
		/// Clearing SelectedLicenses fires the collection-changed handler, which resets the count
		/// to zero before the explicit clear of _selectedProducts.
		/// </summary>
		public void DisableSelection(object obj)
		{
			CanSelectItems = false;
			SelectedLicenses.Clear();
			_selectedProducts.Clear();
		}

		private void EnableItemSelection(object obj)
		{
			CanSelectItems = true;
		}

		/// <summary>
		/// A single network license in the selection disables deactivation.
		/// </summary>
		private bool CanDeactivate(object obj)
		{
			if (SelectedLicensesCount > 0)
			{
				return SelectedLicenses.All((LicenseListItemModel l) => l.LicenseType != LicenseType.Network);
			}
			return false;
		}

		/// <summary>
		/// Runs on every add, remove or reset. Two selected licenses that each map to one product
		/// give two entries, so the Start methods then take the multi-product path.
		/// </summary>
		private void OnSelectedLicensesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			SelectedLicensesCount = SelectedLicenses.Count();
			_selectedProducts.Clear();
			foreach (LicenseListItemModel selectedLicense in SelectedLicenses)
			{
				List<ProductModel> productsByAppShortNames = _allAppsRepo.AllProducts.GetProductsByAppShortNames(selectedLicense.Features);
				_selectedProducts.AddRange(productsByAppShortNames);
			}
		}

		private void StartDeactivation(object obj)
		{
			CanSelectItems = false;
			_eventAggregator.GetEvent<DeactivateEvent>().Publish();
		}

		/// <summary>
		/// Clears the list, then builds entries license by license; any exception stops the rest of
		/// the load and is only logged, so the list can end up partial.
		/// </summary>
		public void LoadAllActiveLicenses()
		{
			try
			{
				AllActiveLicenses.Clear();
				// The cached maintenance info is preferred; only when it is null are maintenance
				// dates requested for every activation key.
				List<MaintenanceLicenseModel> licsKeysInfos = _activatedAppsRepository.LinensesInformation?.LicsKeysInfos;
				if (licsKeysInfos == null)
				{
					licsKeysInfos = new LicenseMaintenanceDatesWebRequestService().GetMaintenanceDates(_activatedAppsRepository.Licenses.Select((ILicenseItem x) => x.ActivationKey).ToList());
				}
				{
					foreach (ILicenseItem license in _activatedAppsRepository.Licenses)
					{
						List<ProductModel> products = null;
						_activatedAppsRepository.LoadStandaloneKeysProductInformation();
						string productsLicInfoGuid = string.Empty;
						// Keys are matched case-insensitively by lowering both sides.
						if (licsKeysInfos != null && licsKeysInfos.Any((MaintenanceLicenseModel x) => x.Code.ToLower() == license.ActivationKey.ToLower()))
						{
							productsLicInfoGuid = licsKeysInfos.FirstOrDefault((MaintenanceLicenseModel x) => x.Code.ToLower() == license.ActivationKey.ToLower()).Guid;
							try
							{
								// Collects features that are neither an app of any matching
								// product nor a product short name. The result is only logged, and
								// a failure here is caught so the license still loads.
								List<string> featuresNotInProducts = license.Features.ToList().FindAll((string f) => !_allAppsRepo.AllProducts.GetProductsByAppShortNames(license.Features).GetAppsByAppShortNames(license.Features)
										.Any((AppModel a) => a.AppShortNameInternal.ToLower() == f.ToLower()))
									.Where((string x) => !_allAppsRepo.AllProducts.Any((ProductModel pr) => pr.AppShortName == x)).ToList();
								if (featuresNotInProducts.Any())
								{
									LoggerInternal.WriteLine("InfoId:60e8abbf-9970-40e7-ac21-b2ce36a3648f\nLicense Key contains Feature(s), does not exist In AppStore:\n" + string.Join("\n", featuresNotInProducts));
								}
							}
							catch (Exception ex)
							{
								LoggerInternal.WriteLine("ErrId:d7b0a1c4-0bf7-42e5-bc26-bf9a0500ca50\nUnexpected error occurred\nLicense check FeaturesNotInProducts failed", ex);
							}
							// Both branches make the same call; productsLicInfoGuid holds the
							// matched guid only in this branch and is empty in the other.
							products = _allAppsRepo.AllProducts.GetProductsFromLicKeyWithCompleteListOfFeatures(license.Features.ToList(), null, productsLicInfoGuid);
						}
						else
						{
							products = _allAppsRepo.AllProducts.GetProductsFromLicKeyWithCompleteListOfFeatures(license.Features.ToList(), null, productsLicInfoGuid);
						}
						// When a key spans several products, one combined entry is built. The
						// product with the most features serves as template, its features are
						// replaced by the apps named in the key, and it is renamed. Example:
						// products A with 5 features and B with 2, key features x and y: the entry
						// is based on A, with Features set to the apps x and y found in A or B.
						if (products?.Count > 1)
						{
							IEnumerable<AppModel> productApps = products.SelectMany((ProductModel x) => x.Features);
							List<AppModel> licensedApps = new List<AppModel>();
							products = products.OrderByDescending((ProductModel x) => x.Features.Count).ToList();
							ProductModel productModel = products.FirstOrDefault().ShallowCopy();
							productModel.AppShortName = _defaultLicenseName;
							foreach (string licenseFeature in license.Features)
							{
								AppModel appModel = productApps.FirstOrDefault((AppModel x) => x.AppShortName == licenseFeature);
								if (appModel != null)
								{
									licensedApps.Add(appModel);
								}
							}
							productModel.Features = licensedApps;
							productModel.Name = GetProductNameFromLicKeysInfo(licsKeysInfos, license);
							LicenseListItemModel licenseListItemModel = CreateLicenseListItem(license, productModel.Name, productModel);
							if (licenseListItemModel != null)
							{
								AllActiveLicenses.Add(licenseListItemModel);
							}
							continue;
						}
						// A single matching product is used directly, under its own catalog name.
						if (products?.Count == 1)
						{
							foreach (ProductModel item in products)
							{
								LicenseListItemModel licenseListItemModel = CreateLicenseListItem(license, item.Name, item);
								if (licenseListItemModel != null)
								{
									AllActiveLicenses.Add(licenseListItemModel);
								}
							}
							continue;
						}
						// No product matched the features: the maintenance record's guid is used
						// instead. A license without a record, or whose record has an empty guid,
						// gets no entry.
						LicenseListItemModel licenseItem = new LicenseListItemModel();
						MaintenanceLicenseModel maintenanceLicenseModel = licsKeysInfos?.FirstOrDefault((MaintenanceLicenseModel x) => x.Code.ToLower() == license.ActivationKey.ToLower());
						if (maintenanceLicenseModel == null)
						{
							continue;
						}
						productsLicInfoGuid = maintenanceLicenseModel.Guid;
						if (string.IsNullOrEmpty(productsLicInfoGuid))
						{
							continue;
						}
						// If the guid names a catalog product, the entry keeps only those of its
						// features that appear in the key, as in the multi-product case.
						ProductModel productByGuid = _allAppsRepo.AllProducts.FirstOrDefault((ProductModel x) => x.Guid.ToLower() == productsLicInfoGuid.ToLower());
						if (productByGuid != null)
						{
							List<AppModel> features = productByGuid.Features;
							List<AppModel> licensedApps = new List<AppModel>();
							ProductModel productModel = productByGuid.ShallowCopy();
							productModel.AppShortName = _defaultLicenseName;
							foreach (string licenseFeature in license.Features)
							{
								AppModel appModel = features.FirstOrDefault((AppModel x) => x.AppShortName == licenseFeature);
								if (appModel != null)
								{
									licensedApps.Add(appModel);
								}
							}
							productModel.Features = licensedApps;
							productModel.Name = GetProductNameFromLicKeysInfo(licsKeysInfos, license);
							licenseItem = CreateLicenseListItem(license, productModel.Name, productModel);
							if (licenseItem != null)
							{
								AllActiveLicenses.Add(licenseItem);
							}
							continue;
						}
						// Last resort: the name comes from the guid map's AppShortName, or else
						// the default name, and the entry gets an empty ProductModel.
						string productName = (from x in RepositoryOptionProvider.GetProductGuidMapList().ToList()
							where x.Guid.ToLower() == productsLicInfoGuid.ToLower()
							select x).FirstOrDefault()?.AppShortName ?? _defaultLicenseName;
						licenseItem = CreateLicenseListItem(license, productName, new ProductModel());
						AllActiveLicenses.Add(licenseItem);
					}
					return;
				}
			}
			catch (Exception ex)
			{
				LoggerInternal.WriteLine("ErrId:72c76b62c46b44d499fa995f91caa3e7\nUnexpected error occurred", ex);
			}
		}

		/// <summary>
		/// Looks up the maintenance record by key (case-insensitive), then the catalog product with
		/// that guid (ignoring case); if either step fails or the name is empty, the default name
		/// is returned.
		/// </summary>
		private string GetProductNameFromLicKeysInfo(List<MaintenanceLicenseModel> licsKeysInfos, ILicenseItem license)
		{
			MaintenanceLicenseModel maintenanceLicenseModel = ((licsKeysInfos != null) ? licsKeysInfos.Where((MaintenanceLicenseModel x) => x.Code.ToLower() == license.ActivationKey.ToLower()).FirstOrDefault() : null);
			if (maintenanceLicenseModel == null)
			{
				return _defaultLicenseName;
			}
			string name = _allAppsRepo.AllProducts.FirstOrDefault((ProductModel x) => string.Equals(x.Guid, maintenanceLicenseModel.Guid, StringComparison.OrdinalIgnoreCase))?.Name;
			if (!string.IsNullOrEmpty(name))
			{
				return name;
			}
			return _defaultLicenseName;
		}

		/// <summary>
		/// Returns null after logging any exception; the callers check for null before adding,
		/// except the last-resort path in LoadAllActiveLicenses.
		/// </summary>
		private LicenseListItemModel CreateLicenseListItem(ILicenseItem license, string productName, ProductModel product)
		{
			try
			{
				LicenseListItemModel licenseListItemModel = new LicenseListItemModel();
				licenseListItemModel.LicenseKey = license.ActivationKey;
				licenseListItemModel.Features = license.Features.ToList();
				// Maintenance-cycle licenses show MaintenanceValidUntil; all others show
				// ValidUntil, both formatted as day, abbreviated month and year.
				if (license.LicenseLifeCycle == (int)LicenseLifeCycleType.Maintenance)
				{
					licenseListItemModel.ExpirationDate = license.MaintenanceValidUntil.ToString("dd MMM yyyy");
					licenseListItemModel.LicExpirationDate = license.MaintenanceValidUntil;
				}
				else
				{
					licenseListItemModel.ExpirationDate = license.ValidUntil.ToString("dd MMM yyyy");
					licenseListItemModel.LicExpirationDate = license.ValidUntil;
				}
				licenseListItemModel.ProductName = productName;
				// Without a product, the entry gets an empty ProductModel and counts as installed.
				if (product != null)
				{
					licenseListItemModel.ProductFull = product;
					licenseListItemModel.IsInstalled = product.IsInstalled();
				}
				else
				{
					licenseListItemModel.ProductFull = new ProductModel();
					licenseListItemModel.IsInstalled = true;
				}
				IDictionary<string, string> tags = license.Tags;
				// A numeric subscription period below 60 on a non-trial license gives
				// SubscriptionExpired; otherwise Maintenance. For example, 45 gives
				// SubscriptionExpired, but not on a trial, and 90 gives Maintenance. A non-numeric
				// value leaves the status unchanged. The Evaluation and Permanent branches below
				// overwrite this status.
				if (tags.Any((KeyValuePair<string, string> a) => a.Key == "L:SubscriptionLicensePeriod") && int.TryParse(tags["L:SubscriptionLicensePeriod"], out var result))
				{
					licenseListItemModel.ActivationStatus = ((result < 60 && !license.IsTrial) ? AppActivationStatus.SubscriptionExpired : AppActivationStatus.Maintenance);
				}
				// Only the first matching branch applies: PastMain and Maintenance take precedence
				// over the network flag, which is checked only for the other life cycles.
				if (license.LicenseLifeCycle == (int)LicenseLifeCycleType.PastMain || license.LicenseLifeCycle == (int)LicenseLifeCycleType.Maintenance)
				{
					licenseListItemModel.LicenseType = LicenseType.Maintenance;
				}
				else if (license.LicenseLifeCycle == (int)LicenseLifeCycleType.Evaluation)
				{
					licenseListItemModel.ActivationStatus = AppActivationStatus.Evaluation;
					licenseListItemModel.LicenseType = LicenseType.Maintenance;
				}
				else if (license.IsNetworkLicence)
				{
					licenseListItemModel.LicenseType = LicenseType.Network;
					licenseListItemModel.ProductFull.LicenseType = LicenseType.Network;
				}
				else if (license.LicenseLifeCycle == (int)LicenseLifeCycleType.Permanent)
				{
					licenseListItemModel.ActivationStatus = AppActivationStatus.Expired;
				}
				return licenseListItemModel;
			}
			catch (Exception ex)
			{
				LoggerInternal.WriteLine("ErrId:6f1d790e-a432-4721-9bb0-1899a178e3cb\nUnexpected error occurred,\nwhen adding licene for " + productName, ex);
			}
			return null;
		}

		/// <summary>
		/// Finds the entries for prod by name or guid, then through product-group membership;
		/// narrows the matches by feature short name; copies status and dates from the chosen
		/// entry; and with no match falls back to the free, pay-per-use and ended-license checks.
		/// </summary>
		public void UpdateProductActivationStatus(ProductModel prod)
		{
			List<LicenseListItemModel> list = AllActiveLicenses.Where((LicenseListItemModel l) => l.ProductName == prod.Name || l.ProductFull?.Guid == prod.Guid)?.ToList() ?? new List<LicenseListItemModel>();
			if (list.Count == 0 && AllActiveProductGroupsLicenses?.Count > 0)
			{
				list = AllActiveProductGroupsLicenses.FindAll((LicenseListItemModel l) => l.ProductFull.Products.Any((ProductModel p) => p.Name == prod.Name || p.Guid == prod.Guid)).ToList();
			}
			if (list.Count > 0 && prod.Type == ProductType.Product && !string.IsNullOrWhiteSpace(prod.AppShortName))
			{
				// License features are lowered and compared to AppShortNameInternal as stored.
				// This filter can empty the list, which sends prod to the no-license branch.
				list = list.FindAll((LicenseListItemModel x) => x.Features.Any((string f) => f.ToLower() == prod.AppShortNameInternal));
			}
			if (list.Count > 0)
			{
				if (list.Count == 1)
				{
					if (prod.Type == ProductType.Product)
					{
						prod.LicenseType = list[0].LicenseType;
						prod.ActivationStatus = list[0].ActivationStatus;
						// Maintenance status stores the date in MaintenanceValidUntil; any other
						// status stores it in ValidUntil.
						if (prod.ActivationStatus == AppActivationStatus.Maintenance)
						{
							prod.MaintenanceValidUntil = list[0].LicExpirationDate;
						}
						else
						{
							prod.ValidUntil = list[0].LicExpirationDate;
						}
					}
					else
					{
						if (prod.Type != ProductType.ProductGroup)
						{
							return;
						}
						foreach (ProductModel product in prod.Products)
						{
							prod.LicenseType = list[0].LicenseType;
							prod.ActivationStatus = list[0].ActivationStatus;
							if (prod.ActivationStatus == AppActivationStatus.Maintenance)
							{
								prod.MaintenanceValidUntil = list[0].LicExpirationDate;
							}
							else
							{
								prod.ValidUntil = list[0].LicExpirationDate;
							}
						}
					}
				}
				else
				{
					// The priority is Maintenance, then SubscriptionExpired, then Evaluation. With
					// one Evaluation and one Maintenance entry, the Maintenance entry wins; if
					// none has these statuses, prod is left unchanged.
					LicenseListItemModel licenseListItemModel2 = list.Find((LicenseListItemModel l) => l.ActivationStatus == AppActivationStatus.Maintenance) ?? list.Find((LicenseListItemModel l) => l.ActivationStatus == AppActivationStatus.SubscriptionExpired) ?? list.Find((LicenseListItemModel l) => l.ActivationStatus == AppActivationStatus.Evaluation);
					if (licenseListItemModel2 != null)
					{
						if (prod.Type == ProductType.Product)
						{
							prod.LicenseType = licenseListItemModel2.LicenseType;
							prod.ActivationStatus = licenseListItemModel2.ActivationStatus;
							if (prod.ActivationStatus == AppActivationStatus.Maintenance)
							{
								prod.MaintenanceValidUntil = licenseListItemModel2.LicExpirationDate;
							}
							else
							{
								prod.ValidUntil = licenseListItemModel2.LicExpirationDate;
							}
						}
						else
						{
							if (prod.Type != ProductType.ProductGroup)
							{
								return;
							}
							foreach (ProductModel product2 in prod.Products)
							{
								prod.LicenseType = licenseListItemModel2.LicenseType;
								prod.ActivationStatus = licenseListItemModel2.ActivationStatus;
							}
							if (prod.ActivationStatus == AppActivationStatus.Maintenance)
							{
								prod.MaintenanceValidUntil = licenseListItemModel2.LicExpirationDate;
							}
							else
							{
								prod.ValidUntil = licenseListItemModel2.LicExpirationDate;
							}
						}
					}
				}
			}
			else
			{
				if (list.Count != 0)
				{
					return;
				}
				// A product with no features also passes All and becomes Free. Checks run in
				// order: Free, AddOn, then Expired; if none applies, the status is left as it was.
				if (prod.Features.All((AppModel f) => f.IsFree()))
				{
					prod.ActivationStatus = AppActivationStatus.Free;
					return;
				}
				if (prod.ProductCommerceType == AppCommercialType.PayPerUse)
				{
					prod.ActivationStatus = AppActivationStatus.AddOn;
					return;
				}
				// An ended license must contain every feature of the product, compared lowercased
				// to AppShortNameInternal; the product and all its features are then marked
				// Expired.
				if (_activatedAppsRepository.EndedLicenses?.Find((ILicenseItem l) => prod.Features.All((AppModel f) => l.Features.Any((string t) => t?.ToLower() == f.AppShortNameInternal))) != null)
				{
					prod.ActivationStatus = AppActivationStatus.Expired;
					foreach (AppModel feature in prod.Features)
					{
						feature.ActivationStatus = AppActivationStatus.Expired;
					}
				}
			}
		}
	}
}
