/*
 * Six actions, valued 0 to 5 in declared order.
 */
namespace Valdanix.DrareVan.UI.ViewModels
{
    public enum DownloadFeatureAction
    {
        ActivationOnly,
        SelectNone,
        SelectAll,
        SelectDefault,
        InstallSelected,
        InstallAll
    }
}
