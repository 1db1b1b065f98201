using System.Collections;

namespace Valdanix.DockUtilities
{
    public static class CollectionUtils
    {
        public static bool IsNullOrEmptyIList(this IList list)
        {
            return list == null || list.Count == 0;
        }
    }
}
