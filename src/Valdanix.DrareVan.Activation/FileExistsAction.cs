/*
 * Internal five-option enum, None through AddIndex, visible only inside this assembly.
 */
namespace Valdanix.DrareVan.Activation
{
    enum FileExistsAction
    {
        None,
        Delete,
        DeleteOrAddIndex,
        RemoveOlderLines,
        AddIndex
    }
}
