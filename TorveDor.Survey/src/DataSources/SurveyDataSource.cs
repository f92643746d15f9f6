/*
 * Fetches survey data from a service endpoint through the inherited GetDataAsync call, then
 * unwraps the returned result wrapper into either one entity or a list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;

namespace TorveDor.Survey.DataSources {
    public class SurveyDataSource : SynergyDataSource, ISurveyDataSource {
        public SurveyDataSource(ISynergyConnection synergyConnection, ITranslationEngine translationEngine, IReachability reachability, IConnectionHelper connectionHelper) :
            base(synergyConnection, translationEngine, reachability, connectionHelper) { }

        public async Task<T> GetEntityAsync<T>(string endpoint, bool singleResultService, Dictionary<string, string> additionalHeaers, CancellationToken cancellationToken) where T : class {
            BaseResultWrapper<T> wrapper = await GetDataAsync<T>(endpoint, singleResultService, additionalHeaers, cancellationToken);
            // The flag picks the wrapper type to cast to. A single-result reply holds the entity
            // directly in d. Otherwise the first item of d.results is returned, or null if that
            // list is empty.
            if (singleResultService)
                return ((SingleResultWrapper<T>)wrapper)?.d;
            return ((ResultWrapper<T>) wrapper)?.d.results.FirstOrDefault();
        }

        public async Task<List<T>> GetListAsync<T>(string endpoint, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) where T : class {
            // Always asks for the multi-result form, which the ResultWrapper cast expects. A null
            // wrapper yields a null list, not an empty one.
            ResultWrapper<T> result = (ResultWrapper<T>) await GetDataAsync<T>(endpoint, false, additionalHeaders, cancellationToken);
            return result?.d.results;
        }
    }
}
