namespace Valdanix.DrareVan.Services
{
    public interface IMessageService
    {
    }
}
