/*
 * Posts a JSON body to the account-flow REST service and returns the first item of the response's
 * d.results list. AccountPostAsync delegates to a private method that checks network reachability,
 * builds the URL from the connection's base URL, sets verbose OData headers and adds an access
 * token when enterprise identity is used. It then hands the raw reply to HandleListResult.
 * Authentication exceptions are replaced by a new one with a fixed code and message.
 */
using CyveTix.DataSources.DataModels;
using TorveDor.Account.DataModels;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using System;
using System.Collections.Generic;
using CyveTix.DataSources;
using CyveTix.Helpers;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace TorveDor.Account.DataSources
{
    public class AccountDataSource : CyveTix.DataSources.SynergyDataSource, IAccountDataSource
    {
        public AccountDataSource(ISynergyConnection connection, ITranslationEngine translationEngine, IReachability reachability, IConnectionHelper connectionHelper) : base(connection, translationEngine, reachability, connectionHelper) { }

        public async Task<T> AccountPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            var data = await DocumentPostDataAsync<T>(endpoint, postData, cancellationToken);
            // Yields null when the response, d or results is null, and also when results is empty,
            // since T is a reference type.
            return data?.d?.results?.FirstOrDefault();
        }

        private async Task<ResultWrapper<T>> DocumentPostDataAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            // Checked before any URL or client work, so being offline fails at once with an
            // offline exception rather than as a network error.
            if (this._reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }

            // The endpoint is appended verbatim after the fixed service path.
            Uri url = new Uri(this._connection.Url + "/services/calvetro.accountflow.rest.svc/" + endpoint, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();
                var headers = new Dictionary<string, string> { { "Accept", "application/json;odata=verbose" }, { "Content-Type", "application/json;odata=verbose" }, { "DataServiceVersion", "3.0" } };

                if (_connection.AuthenticationMode == AuthenticationMode.EnterpriseIdentity)
                {
                    // Must run before AccessToken is read on the next lines so the header carries
                    // a current token.
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }

                var serverJsonResult = await client.PostAsync(url, postData, headers, cancellationToken);

                return HandleListResult<T>(serverJsonResult);
            }
            catch (CalvetroAuthenticationException)
            {
                // Only authentication exceptions are caught; the original's details are discarded,
                // and every other exception propagates unchanged.
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Loggin in has failed. Please check your username and password");
            }
        }
    }
}
