namespace Valdanix.DrareVan.Services
{
    public interface IMessageService
    {
        void ShowMessage(string text, string caption);

        void ShowError(string text, string caption);
    }
}
