/*
 * Sends JSON data by POST to an endpoint under the connection's document-flow REST service path
 * and returns the first item of the parsed result list. The public method hands off to a private
 * one, which checks network reachability, builds OData verbose headers and adds token headers in
 * OAuth mode.
 */
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TorveDor.Document.DataSources
{
	public class DocumentDataSource : SynergyDataSource, IDocumentDataSource
	{
		public DocumentDataSource(ISynergyConnection connection, ITranslationEngine translationEngine, IReachability reachability, IConnectionHelper connectionHelper) : base(connection, translationEngine, reachability, connectionHelper)
		{
		}

		/// <summary>
		/// Given a endpoint and POST data, perform a POST operation to that endpoint with the given data
		/// </summary>
		public async Task<T> DocumentPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
		{
			ResultWrapper<T> result = await DocumentPostDataAsync<T>(endpoint, postData, cancellationToken);

			// A null wrapper gives null, and so does an empty results list, since T is a class.
			return result?.d.results.FirstOrDefault();
		}

		private async Task<ResultWrapper<T>> DocumentPostDataAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
		{
			if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
			{
				// Reachability is checked before the URI or client is built, so no request is
				// attempted while offline.
				throw new CalvetroOfflineException(_translationEngine);
			}

			Uri uri = new Uri(_connection.Url + "/services/calvetro.documentflow.rest.svc/" + endpoint, UriKind.RelativeOrAbsolute);

			try
			{
				IRestHttpClient client = _connection.RestHttpClient();

				Dictionary<string, string> headers = new Dictionary<string, string>
				{
					{"Accept", "application/json;odata=verbose"},
					{"Content-Type", "application/json;odata=verbose"},
					{"DataServiceVersion", "3.0" }
				};

				if (_connection.AuthenticationMode == AuthenticationMode.OAuth)
				{
					// Awaited before AccessToken is read, so the header gets the value as it
					// stands after this call.
					await _connection.EnsureAccessToken();
					headers.Add("AccessTokenType", "OAUTH");
					headers.Add("AccessToken", _connection.AccessToken);
				}
				string httpResult = await client.PostAsync(uri, postData, headers, cancellationToken);

				return HandleListResult<T>(httpResult);
			}
			catch (CalvetroAuthenticationException)
			{
				// Any authentication failure from the token step or the POST is replaced by one
				// with a fixed code and message. Other exceptions pass through unchanged.
				throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
			}
		}
	}
}
