/*
 * Survey data source contract that extends the base data source with generic fetches of a single
 * entity or a list from an endpoint. Each fetch accepts extra request headers and a cancellation
 * token.
 */
using CyveTix.DataSources.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TorveDor.Survey.DataSources
{
    public interface ISurveyDataSource : ISynergyDataSource
    {
        Task<T> GetEntityAsync<T>(string endpoint, 
            bool singleResultService, 
            Dictionary<string, string> additionalHeaders, 
            CancellationToken cancellationToken) where T : class;

        Task<List<T>> GetListAsync<T>(string endpoint,
            Dictionary<string, string> additionalHeaders,
            CancellationToken cancellationToken) where T : class;
    }
}
