/*
 * Names the source an IAppRepository reports: combined, registry or web.
 */
namespace Valdanix.DrareVan.Data.Interfaces
{
    public enum RepositoryType
    {
        Combined,
        Registry,
        Web
    }
}
