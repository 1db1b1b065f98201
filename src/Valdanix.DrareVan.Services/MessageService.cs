using System.Windows;

namespace Valdanix.DrareVan.Services
{
    public class MessageService : IMessageService
    {
        public void ShowMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);           
        }

         
        public void ShowError(string text, string caption)
        {            
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);           
        }

    }
}
