/*
 * Contract for a view model that raises property-change notifications and handles activation work.
 * It holds an activation key, activates or deactivates apps, starts trials and free-tool
 * registration, removes and lists licenses, and queries network licenses. Activation, trial
 * requests and license removal return Tasks, while deactivation returns a list of strings.
 */
using Ac.Licensing.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Events;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Valdanix.DrareVan.Models;

namespace Valdanix.DrareVan.Activation
{
    public interface IActivationViewModel : IViewModel, INotifyPropertyChanged
    {
        string ActivationKey { get; set; }
        void SetAppActivationStatus(ProductModel product);
        Task<List<string>> ActivateAppsAsync();
        List<string> Deactivate();
        void StartFreeToolRegistration(StartFreeToolActivationEventArgs args);
        void StartTrial(string packForTrialName, string packForTrialGuid, TrialType trialType);
        Task<bool> SendTrialRequest(bool isAutoActivation);
        Task<bool> RemoveLicenseAsync(string licenseKey);
        void ManageLicenses();
        List<ILicenseItem> GetAllActiveLicenses();
        /// <summary>
        /// obj defaults to null, so callers may call Refresh() with no argument.
        /// </summary>
        void Refresh(object obj = null);
        List<LicenseListItemModel> GetNetworkLicenses();
        bool ForLicenseManagementOnly { get; set; }
        void Load();
        List<ProductModel> GetProductsBeingActivated(string activationKey, List<string> features);
    }
}
