/*
 * Declares an empty public class whose constructor does nothing.
 */
using System.Security.Principal;

namespace Valdanix.DrareVan.Activation
{
    public class Preload
    {
        public Preload()
        {
        }
    }
}
