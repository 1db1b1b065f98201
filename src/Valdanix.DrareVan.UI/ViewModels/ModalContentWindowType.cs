/*
 * Names the kinds of content a modal window can show, such as download progress, messages, prompts
 * and notices.
 */
using Prism.Events;
using System.Windows;
using System.ComponentModel.DataAnnotations;

namespace Valdanix.DrareVan.UI.ViewModels
{
    /// <summary>
    /// Members get implicit values 0 to 9 in declared order, so reordering them changes their
    /// numbers.
    /// </summary>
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
