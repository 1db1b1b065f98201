/*
 * Contract for fetching a list of welcome-data strings asynchronously as a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valdanix.DrareVan.Data.Interfaces
{
    public interface IWelcomeDataRepository
    {
        Task<List<string>> GetWelcomeDataAsync();
    }
}
