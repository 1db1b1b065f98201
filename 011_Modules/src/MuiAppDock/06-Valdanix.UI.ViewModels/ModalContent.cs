using Prism.Events;
using System.Windows;
using System.ComponentModel.DataAnnotations;
using Valdanix.DrareVan.UI.Events;
using Valdanix.DrareVan.UI.Resources;

using Valdanix.Utilities.Util;

namespace Valdanix.DrareVan.UI.ViewModels
{
    public enum ModalContentWindowType
    {
        AppDownloadProgress,
        MessageBox,
        AwaitForServer,
        YesNoMessage,
        DownloadProgressBar,
        UpdateDockMessage,
        DisableAll,
        LoadingIntro,
        SuccessfullUpdateMessage,
        DeactivationMessage
    }
}
