using Valdanix.DrareVan.Activation.Events;
using Valdanix.DrareVan.Models.BaseClasses;
using Prism.Events;
using System.Windows.Input;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Advanced options page of the licence manager (network licence manager, release of network licences);
    /// closing it returns to the licence manager.
    /// </summary>
    public class AdvancedOptionsViewModel : ModelBase, IViewModel
    {
        private IEventAggregator _eventAggregator;

        public AdvancedOptionsViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            CloseCommand = new RelayCommand(Close);
        }

        public ICommand CloseCommand { get; private set; }

        private void Close(object obj)
        {
            _eventAggregator.GetEvent<OpenLicenseManagerEvent>().Publish();
        }
    }
}
