/*
 * Binding contract for a notification: title, message, a visibility flag and two buttons, each
 * pairing label text with a command.
 */
using System.Windows.Input;

namespace Valdanix.DrareVan.UI.ViewModels.Notification
{
    public interface INotificationViewModel
    {
        string Title { get; set; }
        string Message { get; set; }
        string Button1Text { get; set; }
        string Button2Text { get; set; }
        bool IsNotificationVisible { get; set; }
        ICommand Button1Command { get; set; }
        ICommand Button2Command { get; set; }
    }
}
