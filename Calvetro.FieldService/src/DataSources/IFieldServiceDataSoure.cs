/*
 * Extends the base data source with generic calls. One fetches a single entity and another a list
 * from an endpoint, each sending extra headers from a dictionary. A third posts string data to a
 * worklist endpoint. Every call takes a cancellation token, and results must be reference types.
 */
using CyveTix.DataSources.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Calvetro.FieldService.DataSources
{
    public interface IFieldServiceDataSoure : ISynergyDataSource
    {
        Task<T> GetEntityAsync<T>(string endpoint, bool singleResultService, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) where T : class;
        Task<List<T>> GetListAsync<T>(string endpoint, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) where T : class;
        Task<T> WorklistPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class;
    }
}
