/*
 * Generic one-way conversion from TFrom to TTo through a single Map method.
 */
using System.Linq;

namespace Valdanix.DrareVan.Activation
{
    public interface IMapper<TFrom, TTo>
    {
        TTo Map(TFrom from);
    }
}
