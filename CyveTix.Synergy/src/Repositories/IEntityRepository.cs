/*
 * Fetches lookup data for an entity property, filtered by a search text. The second call also
 * takes a session id.
 */
using CyveTix.App.Models;
using CyveTix.Repositories;
using CyveTix.Synergy.DataModels;
using System.Threading.Tasks;

namespace CyveTix.Synergy.Repositories
{
    public interface IEntityRepository : IBaseRepository
    {
        Task<GenericBrowserResult> GetBrowserData(IEntityProperty prop, object type, object id, string search);

        Task<GenericBrowserResult> GetNextBrowserData(IEntityProperty prop, object type, object id, int sessionId, string search);

    }
}
