using Prism.Events;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Themes;
using Valdanix.DrareVan.UI.ViewModels;
using WindowType = Valdanix.DrareVan.UI.ViewModels.ModalContentViewModel.ModalContentWindowType;

namespace Valdanix.DrareVan.UI.Services
{
    /// <summary>
    /// Builds the modal dialogs of the Dock. Every Show... method returns the <see cref="ModalContentViewModel"/>
    /// to be shown (MainViewModel.ModalContentModel); the Get...Result methods wait for the user's answer,
    /// given when the dialog raises <see cref="ModalContentViewModel.Closed"/>.
    /// </summary>
    public static class ModalContentUtilities
    {
        #region Fields

        private static IEventAggregator _eventAggregator;

        #endregion

        #region Methods

        public static void Init(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public static ModalContentViewModel ShowMessage(string message)
        {
            return Create(WindowType.MessageBox, message);
        }

        public static ModalContentViewModel ShowDownloadProgressBar()
        {
            return Create(WindowType.DownloadProgressBar, MuiHelper.TranslateText("messageDownloading", "Downloading"));
        }

        public static ModalContentViewModel ShowProgressBarWaiting(string message)
        {
            return Create(WindowType.AwaitForServer, message);
        }

        public static ModalContentViewModel HideModalContent()
        {
            var modalContent = Create(WindowType.DisableAll, string.Empty);
            modalContent.IsVisible = false;
            return modalContent;
        }

        public static ModalContentViewModel ShowLoadingIntroScreen()
        {
            var modalContent = Create(WindowType.LoadingIntro, string.Empty);
            modalContent.IntroUrl = AppStoreSourceConstants.GetIntroUrl();
            return modalContent;
        }

        public static ModalContentViewModel ShowDockUpdateMessage(bool isCritical)
        {
            var modalContent = Create(WindowType.UpdateDockMessage, isCritical
                ? MuiHelper.TranslateText("messageCriticalDockUpdate", "A critical update of the Dock is available.\nPlease update the Dock to continue.")
                : MuiHelper.TranslateText("messageDockUpdateAvailable", "A new version of the Dock is available.\nDo you want to update now?"));
            modalContent.Title = MuiHelper.TranslateText("titleDockUpdateAvailable", "Dock update available");
            return modalContent;
        }

        public static ModalContentViewModel ShowYesNoMessage(string message)
        {
            return Create(WindowType.YesNoMessage, message);
        }

        public static ModalContentViewModel ShowDeactivationMessage(string message)
        {
            return Create(WindowType.DeactivationMessage, message);
        }

        /// <summary>Lets the user choose the features of a product to install; its default features (all when it names none) are selected at first.</summary>
        public static ModalContentViewModel ShowDownloadFeatureList(ProductModel product)
        {
            var modalContent = Create(WindowType.DownloadFeatureList, MuiHelper.TranslateText("messageSelectFeaturesToInstall", "Select the features to install"));
            modalContent.Title = product?.Name;
            modalContent.ActivatedApps = product?.Features;
            modalContent.DefaultFeatures = product?.InstallByDefault;
            modalContent.MarkAppsToInstall(DownloadFeatureAction.SelectNone);
            modalContent.MarkAppsToInstall(DownloadFeatureAction.SelectDefault);
            return modalContent;
        }

        /// <summary>Lets the user choose the features of several products to install; all are selected at first.</summary>
        public static ModalContentViewModel ShowDownloadAllFeatures(List<ProductModel> products)
        {
            var modalContent = Create(WindowType.DownloadFeatureList, MuiHelper.TranslateText("messageSelectFeaturesToInstall", "Select the features to install"));
            modalContent.ActivatedProducts = products;
            modalContent.MarkAppsToInstall(DownloadFeatureAction.SelectAll);
            return modalContent;
        }

        public static ModalContentViewModel ShowRegistrationForm()
        {
            var modalContent = Create(WindowType.RegistrationForm, string.Empty);
            modalContent.LoadClientInfo();
            return modalContent;
        }

        /// <summary>True when the user answered yes.</summary>
        public static Task<bool> GetYesNoResult(ModalContentViewModel modalContent)
        {
            return WaitForClosed(modalContent, () => modalContent.YesNoResult);
        }

        /// <summary>The guids of the features selected for install (none when the user declined).</summary>
        public static Task<List<string>> GetInstallAppsListResult(ModalContentViewModel modalContent)
        {
            return WaitForClosed(modalContent, () =>
            {
                var apps = modalContent.ActivatedProducts?.SelectMany(p => p.Features) ?? modalContent.ActivatedApps ?? Enumerable.Empty<AppModel>();
                return modalContent.YesNoResult
                    ? apps.Where(a => a.IsSelectedForInstall).Select(a => a.Guid).Distinct().ToList()
                    : new List<string>();
            });
        }

        /// <summary>True when the user continued the registration, false when cancelled.</summary>
        public static Task<bool> GetRegistrationFormResult(ModalContentViewModel modalContent)
        {
            return WaitForClosed(modalContent, () => modalContent.YesNoResult);
        }

        private static ModalContentViewModel Create(WindowType windowType, string message)
        {
            return new ModalContentViewModel(_eventAggregator)
            {
                WindowType = windowType,
                Message = message,
                IsVisible = true
            };
        }

        private static Task<T> WaitForClosed<T>(ModalContentViewModel modalContent, System.Func<T> getResult)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            modalContent.Closed += () => result.TrySetResult(getResult());
            return result.Task;
        }

        #endregion
    }
}
