/*
 * Sends REST requests to the service at the connection's base URL and turns the raw reply text
 * into typed results. Each public call delegates to a protected worker that checks reachability,
 * builds the URL, adds the Accept header, auth headers and any extra headers, then performs the
 * request through the connection's client. The worker passes the reply string to a private handler
 * that validates the JSON, deserializes it into a wrapper or a bare value, and turns any error
 * node into CalvetroConnectionException. Wrapped list replies also update SkipToken and NextUrl,
 * so the last such reply on an instance decides those values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources.DataModels;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.DataSources.Interfaces;
using Newtonsoft.Json;

namespace CyveTix.DataSources
{
    /// <summary>
    /// Holds no per-request state apart from SkipToken and NextUrl. Every request reads the URL,
    /// auth mode and token from the shared connection, so changes to that connection take effect on
    /// the next call.
    /// </summary>
    public class BaseServiceDataSource : IBaseServiceDataSource
    {
        #region Members

        /// <summary>
        /// Supplies the base URL, the HTTP client, the auth mode and the access token for every
        /// request. It is the only constructor dependency checked for null.
        /// </summary>
        protected readonly ISynergyConnection _connection;
        /// <summary>
        /// Passed into every Calvetro exception built here so that codes such as "36314" and
        /// "50403" can be turned into user text.
        /// </summary>
        protected readonly ITranslationEngine _translationEngine;
        /// <summary>
        /// Read at the start of every worker method. The constructor stores it without a null
        /// check.
        /// </summary>
        protected readonly IReachability _reachability;

        #endregion

        #region Properties

        /// <summary>
        /// Set only by HandleSkipToken. It holds the text after "skiptoken=" in the last wrapped
        /// list reply's __next link, or empty when that reply had no link.
        /// </summary>
        public string SkipToken { get; internal set; }
        /// <summary>
        /// Holds the full __next link from the last wrapped list reply. GetDataAsync accepts it
        /// unchanged when it begins with BaseUrl.
        /// </summary>
        public string NextUrl { get; internal set; }

        public string BaseUrl
        {
            // Read from the connection on each access, not cached.
            get { return _connection.Url; }
        }

        #endregion

        #region Constructors

        public BaseServiceDataSource(ISynergyConnection connection, ITranslationEngine translationEngine, IReachability reachability)
        {
            // Only the connection is required. The other two dependencies are stored as given.
            _connection = connection ?? throw new ArgumentNullException("connection");
            _translationEngine = translationEngine;
            _reachability = reachability;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// For a reply that is a bare scalar, such as a count. The text is converted by
        /// HandlePrimitiveResult, not parsed as JSON.
        /// </summary>
        public Task<T> GetPrimitive<T>(string endpoint, CancellationToken cancellationToken) where T : struct
        {
            return GetPrimitiveDataAsync<T>(endpoint, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Deserializes the reply directly into T with no wrapper and no error-node check. A blank
        /// or "null" body yields null.
        /// </summary>
        public Task<T> GetObject<T>(string endpoint, CancellationToken cancellationToken) where T : class 
        {
            return GetObjectDataAsync<T>(endpoint, null, cancellationToken: cancellationToken);
        }

        public Task<T> Get<T>(string endpoint, CancellationToken cancellationToken) where T : class
        {
            // Uses the list path, so a list reply yields its first item.
            return Get<T>(endpoint, false, cancellationToken: cancellationToken);
        }

        public async Task<T> Get<T>(string endpoint, bool singleResultService, CancellationToken cancellationToken) where T : class
        {
            var results = await GetDataAsync<T>(endpoint, singleResultService, cancellationToken: cancellationToken);

            if (singleResultService)
            {
                // For a single-entity reply, d is the entity. It is null when the body was blank,
                // because HandleResult then returns no wrapper.
                var resultsWrapper = results as SingleResultWrapper<T>;
                return resultsWrapper?.d;
            }
            else
            {
                var resultsWrapper = results as ResultWrapper<T>;
                // A wrapped list or a bare-array reply returns its first item, or null when the
                // list is empty.
                if (results is SimpleListResultWrapper<T> simpleListResultWrapper)
                {
                    return simpleListResultWrapper.d?.FirstOrDefault();
                }
                return resultsWrapper?.d.results.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the whole page of items. As a side effect, a wrapped reply refreshes SkipToken
        /// and NextUrl so the caller can request the next page.
        /// </summary>
        public async Task<List<T>> GetList<T>(string endpoint, CancellationToken cancellationToken) where T : class
        {
            BaseResultWrapper<T> results = await GetDataAsync<T>(endpoint, cancellationToken: cancellationToken);

            if (results is ResultWrapper<T> resultsWrapper)
            {
                return resultsWrapper.d.results;
            }

            if (results is SimpleListResultWrapper<T> simpleListResultWrapper)
            {
                return simpleListResultWrapper.d;
            }

            // Reached when the body was blank, because HandleResult returned null and neither
            // pattern matches.
            return null;
        }

        public async Task<T> Post<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            // An empty httpMethod adds no X-HTTP-METHOD header, so this is a plain POST. The
            // result is null for a blank reply body.
            var results = await PostDataAsync<T>(endpoint, postData, null, string.Empty, cancellationToken: cancellationToken);
            return results?.d;
        }

        public Task Merge(string endpoint, string postData, CancellationToken cancellationToken)
        {
            // MergeDataAsync sends a POST with X-HTTP-METHOD MERGE and only checks the reply for
            // an error node, so nothing is returned.
            return MergeDataAsync(endpoint, postData, null, cancellationToken: cancellationToken);
        }

        public async Task<T> Put<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            // Goes through a real PUT request rather than a method override. It returns null for a
            // blank reply, like Post.
            var results = await PutDataAsync<T>(endpoint, postData, null, string.Empty, cancellationToken: cancellationToken);
            return results?.d;
        }

        public Task<bool> Delete(string endpoint, CancellationToken cancellationToken)
        {
            // Completes with true unless an exception is thrown. An error node in the reply
            // surfaces as CalvetroConnectionException.
            return DeleteDataAsync(endpoint, null, cancellationToken: cancellationToken);
        }

        #endregion

        #region Protected Functions

        protected async Task<BaseResultWrapper<T>> GetDataAsync<T>(string endpoint, bool useSingle = false,
            Dictionary<string, string> additionalHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
            where T : class
        {
            // The offline check runs before any URL or token work, so nothing is sent when
            // offline. Any status other than Offline lets the request go ahead.
            if (_reachability.GetNetworkStatus() == NetworkStatus.Offline)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }

            var endpointUri = endpoint;
            // GetDataAsync is the only worker that accepts full URLs: one that already begins with
            // the base URL (case-insensitive), such as a next-page link, is used unchanged.
            // Otherwise the base URL is prefixed; for example, with base URL B, "items" becomes B
            // + "/items".
            if (!endpoint.StartsWith(_connection.Url, StringComparison.OrdinalIgnoreCase))
            {
                // Add / to make relative urls working
                if (!endpoint.StartsWith("/"))
                {
                    endpoint = "/" + endpoint;
                }

                endpointUri = _connection.Url + endpoint;
            }

            // This sits outside the try, so a malformed URL raises UriFormatException directly to
            // the caller.
            var uri = new Uri(endpointUri, UriKind.RelativeOrAbsolute);

            try
            {
                // A client is fetched from the connection for each request rather than stored on
                // the instance.
                var client = _connection.RestHttpClient();

                var headers = new Dictionary<string, string> {{"Accept", "application/json"}};

                // Each authentication mode uses different header names. Any mode other than FID or
                // CalvetroOnline sends no token at all. EnsureAccessToken runs before AccessToken is
                // read so the header carries a current token.
                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    // Add oauth token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                // Extra headers cannot override the defaults. Dictionary.Add throws
                // ArgumentException on a duplicate key such as "Accept" or "Authorization".
                if (additionalHeaders != null)
                {
                    foreach (var item in additionalHeaders)
                    {
                        headers.Add(item.Key, item.Value);
                    }
                }

                // Perform request
                var result = await client.GetAsync(uri, headers, cancellationToken);

                // Single result
                if (useSingle)
                {
                    // Selected when Get is called with singleResultService true. The reply is read
                    // as one entity under d.
                    return HandleSingleResult<T>(result);
                }

                // The list handler detects the reply's shape itself and may update SkipToken and
                // NextUrl.
                return HandleListResult<T>(result);
            }
            catch (CalvetroAuthenticationException)
            {
                // The incoming exception is replaced, so its own message is dropped in favour of
                // the translated "50403" text.
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        protected async Task<T> GetPrimitiveDataAsync<T>(string endpoint, Dictionary<string, string> additionalHeaders = null,
            CancellationToken cancellationToken = default(CancellationToken)) where T : struct
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.Offline)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }

            // Add / to make relative urls working
            if (!endpoint.StartsWith("/"))
            {
                endpoint = "/" + endpoint;
            }

            var endpointUri = _connection.Url + endpoint;

            var uri = new Uri(endpointUri, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();

                // Any content type is accepted, because the reply is converted as plain text
                // instead of being read as a JSON wrapper.
                var headers = new Dictionary<string, string> { { "Accept", "*/*" } };

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    // Add FID oauth token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    // Add oaut token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                if (additionalHeaders != null)
                {
                    foreach (var item in additionalHeaders)
                    {
                        headers.Add(item.Key, item.Value);
                    }
                }

                // Perform request
                var result = await client.GetAsync(uri, headers, cancellationToken);

                // Conversion errors escape as the raw FormatException or InvalidCastException, not
                // as connection errors, because only authentication exceptions are caught here.
                return HandlePrimitiveResult<T>(result);

            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        protected async Task<T> GetObjectDataAsync<T>(string endpoint, Dictionary<string, string> additionalHeaders = null,
            CancellationToken cancellationToken = default(CancellationToken)) where T : class 
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.Offline)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }

            // Add / to make relative urls working
            if (!endpoint.StartsWith("/"))
            {
                endpoint = "/" + endpoint;
            }

            var endpointUri = _connection.Url + endpoint;

            var uri = new Uri(endpointUri, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();

                // Any content type is accepted. The body goes straight to JSON deserialization
                // into T, with no wrapper.
                var headers = new Dictionary<string, string> {{"Accept", "*/*"}};

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    // Add FID oauth token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    // Add oaut token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                if (additionalHeaders != null)
                {
                    foreach (var item in additionalHeaders)
                    {
                        headers.Add(item.Key, item.Value);
                    }
                }

                // Perform request
                var result = await client.GetAsync(uri, headers, cancellationToken);

                // Unlike HandleResult, this path does not look for an error node. An error object
                // in the reply is deserialized into T as far as its fields match.
                return HandleDirectResult<T>(result);

            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        protected async Task<SingleResultWrapper<T>> PostDataAsync<T>(string endpoint, string postData, Dictionary<string, string> additionalHeaders, string httpMethod,
            CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.Offline)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }

            // Add / to make relative urls working
            if (!endpoint.StartsWith("/"))
            {
                endpoint = "/" + endpoint;
            }

            var uri = new Uri(_connection.Url + endpoint, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();

                // The verbose OData types are both requested and declared for the body, so the
                // reply is expected in the d-wrapped single-result shape.
                var headers = new Dictionary<string, string> { { "Accept", "application/json;odata=verbose" }, { "Content-Type", "application/json;odata=verbose" } };

                // Some platforms does not support alternate methods. Those platforms use X-HTTP-METHOD header parameter
                if (!string.IsNullOrEmpty(httpMethod))
                {
                    // Post and Put pass an empty string, so this header is added only when a
                    // caller of this protected method passes a method name.
                    headers.Add("X-HTTP-METHOD", httpMethod);
                }

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    // Add oauth token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                if (additionalHeaders != null)
                {
                    foreach (var x in additionalHeaders)
                    {
                        headers.Add(x.Key, x.Value);
                    }
                }

                // Perform request
                var result = await client.PostAsync(uri, postData, headers, cancellationToken);

                // A reply with an error node throws here. Otherwise the deserialized wrapper is
                // returned.
                return HandleSingleResult<T>(result);
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        protected async Task MergeDataAsync(string endpoint, string postData, Dictionary<string, string> additionalHeaders,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.Offline)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }

            // Add / to make relative urls working
            if (!endpoint.StartsWith("/"))
            {
                endpoint = "/" + endpoint;
            }

            var uri = new Uri(_connection.Url + endpoint, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();

                // The MERGE override is always sent, and the request goes out as a POST carrying
                // that header.
                var headers = new Dictionary<string, string> { { "Accept", "application/json;odata=verbose" }, { "Content-Type", "application/json;odata=verbose" }, { "X-HTTP-METHOD", "MERGE" } };

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    // Add oauth token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                if (additionalHeaders != null)
                {
                    foreach (var x in additionalHeaders)
                    {
                        headers.Add(x.Key, x.Value);
                    }
                }

                // Perform request
                var result = await client.PostAsync(uri, postData, headers, cancellationToken);

                // The parsed wrapper is discarded. Parsing runs only so that an error node or
                // invalid JSON throws CalvetroConnectionException.
                _ = HandleSingleResult<object>(result);
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        protected async Task<SingleResultWrapper<T>> PutDataAsync<T>(string endpoint, string postData, Dictionary<string, string> additionalHeaders, string httpMethod,
            CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.Offline)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }

            // Add / to make relative urls working
            if (!endpoint.StartsWith("/"))
            {
                endpoint = "/" + endpoint;
            }

            var uri = new Uri(_connection.Url + endpoint, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();
                // The same headers as PostDataAsync, but the request below is a real PUT.
                var headers = new Dictionary<string, string> { { "Accept", "application/json;odata=verbose" }, { "Content-Type", "application/json;odata=verbose" } };

                // Some platforms does not support alternate methods. Those platforms use X-HTTP-METHOD header parameter
                if (!string.IsNullOrEmpty(httpMethod))
                {
                    headers.Add("X-HTTP-METHOD", httpMethod);
                }

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    // Add oauth token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                if (additionalHeaders != null)
                {
                    foreach (var x in additionalHeaders)
                    {
                        headers.Add(x.Key, x.Value);
                    }
                }

                // Perform request
                var result = await client.PutAsync(uri, postData, headers, cancellationToken);

                return HandleSingleResult<T>(result);
            }
            catch (CalvetroAuthenticationException)
            {
                // Unlike the other workers, a failed login here reports code "38299" with
                // different fallback text.
                throw new CalvetroAuthenticationException(_translationEngine, "38299", "Username or password incorrect");
            }
        }

        protected async Task<bool> DeleteDataAsync(string endpoint, Dictionary<string, string> additionalHeaders,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.Offline)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }

            // Add / to make relative urls working
            if (!endpoint.StartsWith("/"))
            {
                endpoint = "/" + endpoint;
            }

            var endpointUri = _connection.Url + endpoint;

            var uri = new Uri(endpointUri, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();

                // DELETE is sent as an override header on a POST with no body.
                var headers = new Dictionary<string, string> { { "Accept", "application/json" }, { "X-HTTP-Method", "DELETE" } };

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    // Add FID oauth token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    // Add oauth token to header
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                if (additionalHeaders != null)
                {
                    foreach (var item in additionalHeaders)
                    {
                        headers.Add(item.Key, item.Value);
                    }
                }

                // Perform request
                var result = await client.PostAsync(uri, null, headers, cancellationToken);

                // An empty body counts as success. A body that deserializes with an error node
                // rethrows as CalvetroConnectionException. Any other failure, such as a body that is
                // not the wrapper shape, is swallowed and true is still returned.
                if (!string.IsNullOrEmpty(result))
                {
                    try
                    {
                        // The reply is checked against the list-wrapper shape with PostResultData
                        // items, only to find an error node.
                        CheckError<ResultWrapper<PostResultData>, PostResultData>(result);
                    }
                    catch (CalvetroConnectionException)
                    {
                        // Error-node failures from CheckError must reach the caller, so they are
                        // rethrown before the general catch below can swallow them.
                        throw;
                    }
                    catch (Exception)
                    {
                        // No error or (de)serialization failed, could be result is not an object like 'Label'.
                    }
                }

                // Reached for an empty reply, for a reply with no error node, and for a reply that
                // could not be read as the wrapper.
                return true;
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        #endregion

        #region Private Functions

        private BaseResultWrapper<T> HandleListResult<T>(string result) where T : class 
        {
            BaseResultWrapper<T> results;

            // JsonHelper decides whether the reply is a bare list or an object with a results
            // property. Only the object form carries a __next link.
            if (JsonHelper.IsDirectListNode(result))
            {
                // Handle result as list
                results = HandleResult<SimpleListResultWrapper<T>, T>(result);
            }
            else
            {
                // Handle result as object with results property
                results = HandleResult<ResultWrapper<T>, T>(result);

                // The cast holds because HandleResult returns that wrapper type or null. A null
                // wrapper (blank body) clears SkipToken and NextUrl, while the bare-list branch
                // above leaves them as they were.
                HandleSkipToken((ResultWrapper<T>)results);
            }

            return results;
        }

        private SingleResultWrapper<T> HandleSingleResult<T>(string result) where T : class
        {
            // A single-entity reply gets the same validation and error-node checks as lists, but
            // it never touches SkipToken.
            return HandleResult<SingleResultWrapper<T>, T>(result);
        }

        private T HandlePrimitiveResult<T>(string result)
        {
            try
            {
                // Convert.ChangeType parses with the invariant culture, matching the server's
                // reply format. A null reply becomes the default of T for value types rather than an
                // exception.
                var val = Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture);
                // Conversion uses the invariant culture: for T of int, "42" becomes 42, while
                // "3.5" throws FormatException. For T of double, "3.5" becomes 3.5 whatever the
                // device's culture.
                return (T)val;
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so callers see the original conversion
                // exception type.
                throw;
            }
        }

        private T HandleDirectResult<T>(string result) where T : class 
        {
            T results;

            try
            {
                // The JSON literal null, in any letter case, and blank text both yield null rather
                // than an exception.
                if ("null".Equals(result, StringComparison.OrdinalIgnoreCase) ||
                    string.IsNullOrWhiteSpace(result))
                {
                    results = null;
                }
                else
                {
                    // Text that is not valid JSON is reported with the generic "36314" code
                    // instead of reaching the deserializer.
                    if (!JsonHelper.IsValidJson(result))
                    {
                        throw new CalvetroConnectionException(_translationEngine, "36314", "Connection error.");
                    }

                    // Properties missing from the reply keep T's defaults. Nothing here checks for
                    // an error node.
                    results = JsonConvert.DeserializeObject<T>(result);
                }
            }
            catch (CalvetroConnectionException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // Any other failure, such as a type mismatch during deserialization, becomes a
                // connection error that carries only the original message.
                throw new CalvetroConnectionException(exc.Message);
            }

            return results;
        }

        /// <summary>
        /// Blank input yields a null wrapper, not an exception, so callers such as Post and Put
        /// return null for an empty reply body. Text that is not valid JSON and any deserialization
        /// failure both surface as CalvetroConnectionException, and CalvetroConnectionException itself
        /// passes through unwrapped.
        /// </summary>
        private TWrapper HandleResult<TWrapper, TType>(string result) where TWrapper : BaseResultWrapper<TType> where TType : class
        {
            TWrapper results;

            try
            {
                if (string.IsNullOrWhiteSpace(result))
                {
                    results = null;
                }
                else
                {
                    if (!JsonHelper.IsValidJson(result))
                    {
                        throw new CalvetroConnectionException(_translationEngine, "36314", "Connection error.");
                    }

                    // CheckError both deserializes and throws on an error node, so a returned
                    // wrapper is known to have no error.
                    results = CheckError<TWrapper, TType>(result);
                }
            }
            catch (CalvetroConnectionException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new CalvetroConnectionException(exc.Message);
            }

            return results;
        }

        /// <summary>
        /// Deserializes the reply and turns any error node into an CalvetroConnectionException. The
        /// inner error is preferred over the top-level message. Within it,
        /// internalexception.message wins over innererror.message because it is assigned second.
        /// The generic "36314" text is used only when no non-blank message exists. If the JSON is
        /// the literal null, results is null and reading .error throws NullReferenceException;
        /// callers wrap that as a connection error.
        /// </summary>
        private TWrapper CheckError<TWrapper, TType>(string result) where TWrapper : BaseResultWrapper<TType> where TType : class
        {
            // A valid reply that has a d payload and no error node passes through unchanged. The
            // caller then reads d according to the wrapper type.
            var results = JsonConvert.DeserializeObject<TWrapper>(result);

            if (results.error != null)
            {
                if (results.error.innererror != null)
                {
                    var message = string.Empty;

                    if (!string.IsNullOrWhiteSpace(results.error.innererror.message))
                    {
                        message = results.error.innererror.message;
                    }

                    // For example, with innererror message "A" and internalexception message "B",
                    // the exception carries "B". With only "A", it carries "A".
                    if (!string.IsNullOrWhiteSpace(results.error.innererror.internalexception?.message))
                    {
                        message = results.error.innererror.internalexception.message;
                    }

                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        throw new CalvetroConnectionException(message);
                    }

                    throw new CalvetroConnectionException(_translationEngine, "36314", "Connection error.");
                }

                // An error node with no inner error uses message.value. A missing or blank value
                // falls through to the generic "36314" text below.
                if (results.error.message != null &&
                    !string.IsNullOrWhiteSpace(results.error.message.value))
                {
                    throw new CalvetroConnectionException(results.error.message.value);
                }

                throw new CalvetroConnectionException(_translationEngine, "36314", "Connection error.");
            }

            return results;
        }

        private void HandleSkipToken<T>(ResultWrapper<T> results) where T : class 
        {
            // For a __next value of "items?$skiptoken=abc", the split yields "items?$" and "abc",
            // so SkipToken becomes "abc". If __next lacks "skiptoken=", indexing [1] throws
            // IndexOutOfRangeException, which GetDataAsync does not catch.
            if (results?.d != null && !string.IsNullOrEmpty(results.d.__next))
            {
                // Extract the next skiptoken
                SkipToken = results.d.__next.Split(new[] { "skiptoken=" }, StringSplitOptions.None)[1];
                // The whole link is kept so GetDataAsync can request it as is.
                NextUrl = results.d.__next;
            }
            else
            {
                // Remove skiptoken
                SkipToken = string.Empty;
                // Cleared to empty strings rather than null, so callers can test for the last page
                // with string.IsNullOrEmpty.
                NextUrl = string.Empty;
            }
        }

        #endregion
    }
}
