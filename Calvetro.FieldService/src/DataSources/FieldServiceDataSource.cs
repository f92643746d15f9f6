/*
 * Reads and posts data against the service, building on the inherited SynergyDataSource plumbing.
 * The read methods delegate to GetDataAsync and unwrap what it returns: single-result calls expect
 * a SingleResultWrapper with d, and list calls expect a ResultWrapper with d.results. The post
 * method checks reachability, builds the smswork REST URL and adds OData verbose headers, plus
 * OAuth token headers in token mode. It then posts and returns the first item of the list result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.DataSources
{
    /// <summary>
    /// Representation of the FieldService WCF REST service.
    /// </summary>
    public class FieldServiceDataSource : SynergyDataSource, IFieldServiceDataSoure
    {
        #region Constructor

        public FieldServiceDataSource(
            ISynergyConnection synergyConnection,
            ITranslationEngine translationEngine,
            IReachability reachability,
            IConnectionHelper connectionHelper)
            : base(synergyConnection, translationEngine, reachability, connectionHelper)
        {
        }

        #endregion

        #region IFieldServiceDataSoure

        /// <summary>
        /// Unwraps either shape: with singleResultService it returns the d payload, otherwise the
        /// first element of d.results. A wrapper of the other type, or an empty list, gives null
        /// instead of throwing.
        /// </summary>
        public async Task<T> GetEntityAsync<T>(string endpoint, bool singleResultService, Dictionary<string, string> additionalHeaders, System.Threading.CancellationToken cancellationToken) where T : class
        {
            var result = await GetDataAsync<T>(endpoint, singleResultService, additionalHeaders, cancellationToken);
            return singleResultService ? (result as SingleResultWrapper<T>)?.d : (result as ResultWrapper<T>)?.d?.results?.FirstOrDefault();
        }

        /// <summary>
        /// Always requests the list shape and returns the whole results list, or null when the
        /// result is not a ResultWrapper.
        /// </summary>
        public async Task<List<T>> GetListAsync<T>(string endpoint, Dictionary<string, string> additionalHeaders, System.Threading.CancellationToken cancellationToken) where T : class
        {
            var result = await GetDataAsync<T>(endpoint, false, additionalHeaders, cancellationToken) as ResultWrapper<T>;
            return result?.d.results;
        }

        public async Task<T> WorklistPostAsync<T>(string endpoint, string postData, System.Threading.CancellationToken cancellationToken) where T : class
        {
            try
            {
                // The offline check runs first, so no request is built and no token is refreshed
                // while the network is unreachable.
                if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                    throw new CalvetroOfflineException(_translationEngine);

                var uri = new Uri($"{this._connection.Url}/services/calvetro.smswork.rest.svc/{endpoint}", UriKind.RelativeOrAbsolute);

                var http = _connection.RestHttpClient();
                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json;odata=verbose"},
                    {"Content-Type", "application/json;odata=verbose" },
                    {"DataServiceVersion",  "3.0" }
                };

                // Token mode refreshes the access token before reading it, so the header carries
                // the current value.
                if (_connection.AuthenticationMode == AuthenticationMode.Token)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }

                var result = await http.PostAsync(uri, postData, headers, System.Threading.CancellationToken.None);
                var wrapper = HandleListResult<T>(result);

                return wrapper?.d?.results?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #endregion
    }
}
