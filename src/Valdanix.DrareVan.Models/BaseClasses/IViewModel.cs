namespace Valdanix.DrareVan.Models.BaseClasses
{
    /// <summary>
    /// Marks a view model that can be shown as the content of a view.
    /// </summary>
    public interface IViewModel
    {
    }
}
