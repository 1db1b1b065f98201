/*
 * Presents the license agreement link and a metrics-collection opt-in. On agreement it stores the
 * opt-in choice in two places and then navigates to the apps list. Instances come only from
 * Create, because the constructor is private.
 */
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Style.ValidationUtils;
using Valdanix.DrareVan.Themes;
using Prism.Events;
using System.Windows.Input;
using System.Windows.Threading;

namespace Valdanix.DrareVan.UI.ViewModels
{
    public class LicenseAgreementViewModel: ModelBase, IViewModel
    {
        private IEventAggregator _eventAggregator;
        private string _licenseAgreementData;
        private bool _licenseAgreementAccepted;
        /// <summary>
        /// Defaults to false, so metrics collection stays off unless the user turns it on before
        /// agreeing.
        /// </summary>
        private bool _metricsCollectionAgreementAccepted;
        public Dispatcher ParentDispatcher { get; set; }
        public ICommand AgreeCommand { get; private set; }
        public string LicenseAgreementData
        {
            get
            {
                return _licenseAgreementData;
            }
            set
            {
                _licenseAgreementData = value;
                OnPropertyChanged(nameof(LicenseAgreementData));
            }
        }
        public bool LicenseAgreementAccepted
        {
            get
            {
                return _licenseAgreementAccepted;
            }
            set
            {
                _licenseAgreementAccepted = value;
                OnPropertyChanged(nameof(LicenseAgreementAccepted));
            }
        }

        public bool MetricsCollectionAgreementAccepted
        {   get 
            { return _metricsCollectionAgreementAccepted; }
            set 
            {
                _metricsCollectionAgreementAccepted = value;
                OnPropertyChanged(nameof(MetricsCollectionAgreementAccepted));
            }
        }

        private LicenseAgreementViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // The field is filled with the agreement URL from the constants, not with the
            // agreement text.
            _licenseAgreementData = AppStoreSourceConstants.GetLicenseAgreementUrl();
            AgreeCommand = new RelayCommand(AgreeAndGoToDockMainWindow);
        }

        public static LicenseAgreementViewModel Create(IEventAggregator eventAggregator)
        {
            return new LicenseAgreementViewModel(eventAggregator);
        }

        /// <summary>
        /// Both stores receive the same metrics flag before navigation, so the apps view opens with
        /// the choice already saved.
        /// </summary>
        private void AgreeAndGoToDockMainWindow(object obj)
        {
            ConfigAppDomain.SetAllowMetricsDomainValue(_metricsCollectionAgreementAccepted);
            MetricsSettingsController.SetWasSetByDock(_metricsCollectionAgreementAccepted);
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs
            {
                ViewModelType = typeof(AppsViewModel)
            });
        }
    }
}
