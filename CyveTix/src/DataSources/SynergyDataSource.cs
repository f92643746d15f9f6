/*
 * Wraps the Calvetro Synergy REST services: it builds request URLs from the connection's base
 * address, attaches credential headers for the connection's authentication mode, sends the call
 * through the connection's HTTP clients and turns the JSON reply into result wrappers. Each data
 * call first checks reachability, then builds headers, sends the request and passes the body
 * through HandleResult and CheckError, which raise CalvetroConnectionException for server-reported
 * errors. List replies also update the SkipToken and NextUrl properties, so that paging state is
 * shared across all list calls on one instance. PingAsync stands apart: it probes a site with its
 * own short-lived HttpClient and classifies the outcome instead of throwing for most failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using Newtonsoft.Json;

namespace CyveTix.DataSources
{
    /// <summary>
    /// Instances are stateful: SkipToken and NextUrl are overwritten by every list-shaped reply, so
    /// a caller that pages must read them right after the call whose reply it cares about.
    /// </summary>
    public class SynergyDataSource : ISynergyDataSource
    {
        /// <summary>
        /// Supplies the base Url, the authentication mode, the access token and both HTTP clients
        /// used by every call here.
        /// </summary>
        protected readonly ISynergyConnection _connection;
        protected readonly ITranslationEngine _translationEngine;
        protected readonly IReachability _reachability;
        /// <summary>
        /// Optional collaborator: every use is null-checked, unlike the other dependencies, which
        /// are called directly.
        /// </summary>
        protected readonly IConnectionHelper _connectionHelper;

        public SynergyDataSource(ISynergyConnection connection, ITranslationEngine translationEngine, IReachability reachability, 
            IConnectionHelper connectionHelper)
        {
            // Only the connection is validated here; the other dependencies are stored as given.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _translationEngine = translationEngine;
            _reachability = reachability;
            _connectionHelper = connectionHelper;
        }

        /// <summary>
        /// Holds the text after "skiptoken=" in the last list reply's __next link, or an empty
        /// string when that reply had no next link; see HandleSkipToken.
        /// </summary>
        public string SkipToken { get; internal set; }
        public string NextUrl { get; internal set; }

        /// <summary>
        /// Delegates to the REST client of the current connection, so a later call made through the
        /// same connection uses whatever state that reset leaves.
        /// </summary>
        public void ResetClient()
        {
            _connection.RestHttpClient().ResetClient();
        }

        /// <summary>
        /// Probes a site before a connection exists, so it uses a fresh HttpClient rather than the
        /// connection's clients, and returns a PingResult status instead of throwing for most
        /// failures.
        /// </summary>
        public async Task<PingResult> PingAsync(string url, UserAgentBuilder userAgentBuilder)
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);

            url += url.EndsWith("/") ? "docs/portal.aspx" : "/docs/portal.aspx";
            
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);

            try
            {
                using (var httpHandler = HttpHandlerFactory.Create())
                {
                    // Cookies are off so that no stored session cookie can make the probe look
                    // signed in.
                    httpHandler.UseCookies = false;
                    // The false argument leaves the handler undisposed by the client; the
                    // enclosing using block disposes it instead.
                    using (var httpClient = new HttpClient(httpHandler, false))
                    {
                        // Make sure any FID Cookies are no longer known by our HttpClient
                        _connectionHelper?.RemoveCookies();

                        var defaultRequestHeaders = httpClient.DefaultRequestHeaders;
                        defaultRequestHeaders.Add("User-Agent", userAgentBuilder.UserAgent);
                        // Clears any Authorization header so the site answers an anonymous request
                        // and reveals its challenge.
                        defaultRequestHeaders.Authorization = null;
                                                        
                        var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
                        var response = await httpClient.SendAsync(requestMessage);

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // After redirects this holds the final address, so a portal that sends
                            // the browser to one of the two identity provider hosts is reported as
                            // Fid rather than Success.
                            var responseUri = response.RequestMessage.RequestUri;
                            if (responseUri.Host.Contains(".auth0.com") || responseUri.Host.Contains("login.microsoftonline.com"))
                                return new PingResult
                                {
                                    Status = PingStatus.Fid
                                };
                        }

                        // Throws for 1xx and for 399 and above, except 401 and 407, which fall
                        // through as reachable. Example: 401 skips the throw and the
                        // WWW-Authenticate headers are read; 500 throws and lands in the catch;
                        // 302 or 204 skip the throw and return Success.
                        if ((response.StatusCode <= HttpStatusCode.OK || (int)response.StatusCode >= 399)
                            && response.StatusCode != HttpStatusCode.Unauthorized && response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired)
                            response.EnsureSuccessStatusCode();

                        var authenticationScheme = string.Empty;
                        // Keeps the last challenge scheme that is not Negotiate. Example:
                        // challenges "Negotiate", "NTLM" give "NTLM"; only "Negotiate", or no
                        // challenge at all, leave the empty string.
                        foreach (var authenticationHeaderValue in response.Headers.WwwAuthenticate)
                        {
                            if(!"Negotiate".Equals(authenticationHeaderValue.Scheme, StringComparison.OrdinalIgnoreCase))
                                authenticationScheme = authenticationHeaderValue.Scheme;
                        }

                        return new PingResult
                        {
                            Status = PingStatus.Success,
                            AuthenticationScheme = authenticationScheme
                        };
                    }
                }
            }
            catch (Exception e)
            {
                // A base exception carrying this HResult is reported as a certificate problem
                // before any other check.
                if (e.GetBaseException().HResult == -2147012851)
                    return new PingResult
                    {
                        Status = PingStatus.CertificateError
                    };


                // TestForCertificateException returns false when an AuthenticationException
                // appears anywhere in the exception chain, and that case is reported as a
                // certificate error.
                if (!TestForCertificateException(e))
                {
                    return new PingResult
                    {
                        Status = PingStatus.CertificateError
                    };
                }

                // When a helper is present it alone decides the result, so the HResult check below
                // runs only without a helper.
                if (_connectionHelper != null)
                    return _connectionHelper.HandlePingException(e);

                // This HResult turns into a thrown CalvetroConnectionException with a hint about
                // the typed address; every other failure returns Failed below.
                if (e.GetBaseException().HResult == -2147012889)
                    throw new
                        CalvetroConnectionException("The Calvetro Synergy Enterprise site could not be reached. Please check if it was typed correctly");
            }

            // Reached only from the catch block, since every path through the try returns.
            return new PingResult { Status = PingStatus.Failed };
        }

        /// <summary>
        /// Walks the InnerException chain recursively: false as soon as one link is an
        /// AuthenticationException, true when the chain ends without one.
        /// </summary>
        private bool TestForCertificateException(Exception ex)
        {
            if (ex is AuthenticationException)
                return false;
            return ex.InnerException == null || TestForCertificateException(ex.InnerException);
        }

        /// <summary>
        /// Returns true when the entity service root answers with a non-blank body and false when
        /// the body is empty or whitespace; transport errors other than authentication failures
        /// propagate unchanged.
        /// </summary>
        public async Task<bool> CheckSvcHandler()
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);

            // The base Url is concatenated as is, so a base Url that ends in "/" produces a double
            // slash here.
            var url = _connection.Url + "/services/calvetro.entity.rest.svc/";
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();

                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json"}
                };

                // FID connections send the token in two custom headers. CalvetroOnline connections
                // use a Bearer Authorization header instead. Any other mode adds no credentials
                // here and relies on whatever the client itself carries.
                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    // EnsureAccessToken must complete before AccessToken is read, otherwise the
                    // header could carry a missing or expired token.
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                // Uses CancellationToken.None, so this check cannot be cancelled by the caller.
                var taskResult = await client.GetAsync(uri, headers, CancellationToken.None);

                if (!string.IsNullOrWhiteSpace(taskResult))
                    return true;
            }
            catch (CalvetroAuthenticationException)
            {
                // Authentication failures are rethrown as a translated exception with key "50403",
                // which drops the original exception.
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }

            return false;
        }

        public Task<T> GetEntityAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class
        {
            // Delegates with singleResultService false, so the reply is parsed as a list and only
            // its first item is returned.
            return GetEntityAsync<T>(endpoint, false, cancellationToken);
        }

        /// <summary>
        /// The casts hold because GetDataAsync builds a SingleResultWrapper when useSingle is true
        /// and a ResultWrapper otherwise; a blank reply yields null data and so a null result.
        /// </summary>
        public async Task<T> GetEntityAsync<T>(string endpoint, bool singleResultService, CancellationToken cancellationToken) where T : class
        {
            var data = await GetDataAsync<T>(endpoint, singleResultService, null, cancellationToken);
            if (singleResultService)
                return ((SingleResultWrapper<T>)data)?.d;

            var result = (ResultWrapper<T>)data;
            // An empty results list gives null through FirstOrDefault; parsing as a list also
            // updates SkipToken and NextUrl.
            return result?.d.results.FirstOrDefault();
        }

        /// <summary>
        /// Returns the whole results list of one page; further pages must be fetched separately
        /// using NextUrl or SkipToken.
        /// </summary>
        public async Task<List<T>> GetListAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class
        {
            var data = await GetDataAsync<T>(endpoint, false, null, cancellationToken);
            var result = (ResultWrapper<T>)data;
            return result?.d.results;
        }

        /// <summary>
        /// Lets derived classes tunnel another verb through POST by passing it as httpMethod, which
        /// becomes the X-HTTP-METHOD header.
        /// </summary>
        protected async Task<T> PostAsync<T>(string endpoint, string postData, string httpMethod, CancellationToken cancellationToken) where T : class
        {
            return (await PostDataAsync<T>(endpoint, postData, httpMethod, cancellationToken))?.d;
        }

        /// <summary>
        /// Passes an empty httpMethod, so no X-HTTP-METHOD header is sent and the request is a
        /// plain POST.
        /// </summary>
        public async Task<T> PostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            var data = await PostDataAsync<T>(endpoint, postData, string.Empty, cancellationToken);
            return data?.d;
        }

        /// <summary>
        /// Discards any reply content, but an error in the reply still throws through
        /// MergeDataAsync.
        /// </summary>
        public async Task MergeAsync(string endpoint, string postData, CancellationToken cancellationToken)
        {
            await MergeDataAsync(endpoint, postData, cancellationToken);
        }

        /// <summary>
        /// Unlike PostAsync this sends a real PUT through the client's PutAsync, with no method
        /// override header.
        /// </summary>
        public async Task<T> PutAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            var data = await PutDataAsync<T>(endpoint, postData, string.Empty, cancellationToken);
            return data?.d;
        }

        /// <summary>
        /// Posts to the request-flow service and returns the first item of a list-shaped reply, or
        /// null for a blank reply or empty list.
        /// </summary>
        public async Task<T> RequestPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            var data = await RequestPostDataAsync<T>(endpoint, postData, cancellationToken);
            return data?.d.results.FirstOrDefault();
        }

        /// <summary>
        /// Same list parsing as RequestPostAsync, but the endpoint is resolved against the site
        /// root instead of the request-flow service path.
        /// </summary>
        public async Task<T> ActionPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            var data = await ActionPostDataAsync<T>(endpoint, postData, cancellationToken);
            return data?.d.results.FirstOrDefault();
        }

        /// <summary>
        /// Returns every item of the action reply rather than only the first.
        /// </summary>
        public async Task<List<T>> ActionPostListAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            return (await ActionPostDataAsync<T>(endpoint, postData, cancellationToken))?.d.results;
        }

        /// <summary>
        /// Downloads raw bytes through the connection's web client rather than the REST client, and
        /// sends no Accept header.
        /// </summary>
        public async Task<byte[]> GetFileAsync(string endpoint, string fileName, CancellationToken cancellationToken)
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);

            // Unlike the JSON calls, no leading slash is added to the endpoint, so the caller must
            // supply one.
            var uri = new Uri(_connection.Url + endpoint, UriKind.RelativeOrAbsolute);

            try
            {
                // FID downloads rely on a cookie instead of the token headers used by the REST
                // calls.
                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                    await _connection.EnsureFIDCookie();

                return await _connection.WebHttpClient().GetBytesAsync(uri, new Dictionary<string, string>(), cancellationToken);
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        /// <summary>
        /// Returns true unless an exception escapes; it never returns false.
        /// </summary>
        public async Task<bool> DeleteAsync(string endpoint, CancellationToken cancellationToken)
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);

            // Normalises the path: "items(5)" becomes "/items(5)", while "/items(5)" is left
            // unchanged.
            if (!endpoint.StartsWith("/"))
                endpoint = "/" + endpoint;

            var url = _connection.Url + endpoint;
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();

                // The delete is tunnelled through a POST with an X-HTTP-Method header, so the
                // server must honour that override.
                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json"},
                    {"X-HTTP-Method", "DELETE"}
                };

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                // The body is null because a delete carries no payload.
                var result = await client.PostAsync(uri, null, headers, cancellationToken);
                // Only an error the server reports in JSON, which CheckError turns into an
                // CalvetroConnectionException, fails the delete. Any other exception while reading
                // the body is swallowed, and the method still returns true.
                if (!string.IsNullOrEmpty(result))
                {
                    try
                    {
                        CheckError<ResultWrapper<PostResultData>, PostResultData>(result);
                    }
                    catch (CalvetroConnectionException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        // When parsing eventual errors; the JSON result could not be valid. In that scenario please simply catch the result and do not mess with it.
                    }
                }

                // Reached both for an empty reply and for a reply that CheckError accepted or
                // failed to parse.
                return true;
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        /// <summary>
        /// Logging is best effort: it returns silently when offline and swallows every failure, so
        /// callers cannot tell whether the log was sent.
        /// </summary>
        public async Task SendBacoAppLogAsync(string postData)
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                return; 

            // The log endpoint is fixed, not passed in, and is appended to the base Url.
            var uri = new Uri(_connection.Url + "/services/calvetro.action.rest.svc/CreateBacoAppLog_Process", UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();
                
                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json;odata=verbose"},
                    {"DataServiceVersion", "3.0"},
                    {"Content-Type", "application/json;odata=verbose"}
                };

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                // Uses CancellationToken.None, so a log call cannot be cancelled by its caller.
                await client.PostAsync(uri, postData, headers, CancellationToken.None);
            }
            catch (Exception)
            {
                // If we are not able to send anything to the "log service", we don't have to throw on exceptions and/or break other part
            }
        }

        /// <summary>
        /// Shared GET path for the read methods: useSingle picks the wrapper type and therefore
        /// whether paging state is updated.
        /// </summary>
        protected async Task<BaseResultWrapper<T>> GetDataAsync<T>(string endpoint, bool useSingle, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) where T : class
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);

            if (!endpoint.StartsWith("/"))
                endpoint = "/" + endpoint;

            var url = _connection.Url + endpoint;
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();
                
                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json"}
                };

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                // Extra headers are added with Dictionary.Add, so one whose key already exists,
                // such as Accept or AccessToken, throws ArgumentException, which the catch below
                // does not handle.
                if (additionalHeaders != null)
                {
                    foreach (var additionalHeader in additionalHeaders)
                    {
                        headers.Add(additionalHeader.Key, additionalHeader.Value);
                    }
                }
                
                var data = await client.GetAsync(uri, headers, cancellationToken);

                // Single-result parsing never touches SkipToken or NextUrl; only the list branch
                // does.
                if (useSingle)
                    return HandleSingleResult<T>(data);

                return HandleListResult<T>(data);
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        /// <summary>
        /// Shared POST path for PostAsync; the reply is parsed as a single result, and a blank
        /// reply yields null.
        /// </summary>
        private async Task<SingleResultWrapper<T>> PostDataAsync<T>(string endpoint, string postData, string httpMethod, CancellationToken cancellationToken) where T : class
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);

            if (!endpoint.StartsWith("/"))
                endpoint = "/" + endpoint;

            var uri = new Uri(_connection.Url + endpoint, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();
                
                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json;odata=verbose"},
                    {"Content-Type", "application/json;odata=verbose"}
                };

                // An empty or null httpMethod adds no override header; any other value is sent as
                // given.
                if (!string.IsNullOrEmpty(httpMethod))
                {
                    headers.Add("X-HTTP-METHOD", httpMethod);
                }

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                var data = await client.PostAsync(uri, postData, headers, cancellationToken);
                return HandleSingleResult<T>(data);
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        /// <summary>
        /// Same flow as PostDataAsync but with a fixed MERGE override, for partial updates sent
        /// through POST.
        /// </summary>
        private async Task MergeDataAsync(string endpoint, string postData, CancellationToken cancellationToken)
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);
                
            if (!endpoint.StartsWith("/"))
                endpoint = "/" + endpoint;
            
            var uri = new Uri(_connection.Url + endpoint, UriKind.RelativeOrAbsolute);
            
            try
            {
                var client = _connection.RestHttpClient();
                
                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json;odata=verbose"},
                    {"Content-Type", "application/json;odata=verbose"},
                    {"X-HTTP-METHOD", "MERGE"}
                };

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                var data = await client.PostAsync(uri, postData, headers, cancellationToken);
                // The parsed value is dropped; the call exists so that an error reply or invalid
                // JSON still throws.
                HandleSingleResult<object>(data);
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        /// <summary>
        /// The httpMethod parameter is always empty from PutAsync, so the override header is added
        /// only if another caller passes one.
        /// </summary>
        private async Task<SingleResultWrapper<T>> PutDataAsync<T>(string endpoint, string postData, string httpMethod, CancellationToken cancellationToken) where T : class
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);

            if (!endpoint.StartsWith("/"))
                endpoint = "/" + endpoint;

            var uri = new Uri(_connection.Url + endpoint, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();
                
                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json;odata=verbose"},
                    {"Content-Type", "application/json;odata=verbose"}
                };

                if (!string.IsNullOrEmpty(httpMethod))
                {
                    headers.Add("X-HTTP-METHOD", httpMethod);
                }

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }
                else if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("Authorization", "Bearer " + _connection.AccessToken);
                }

                var data = await client.PutAsync(uri, postData, headers, cancellationToken);
                return HandleSingleResult<T>(data);
            }
            catch (CalvetroAuthenticationException)
            {
                // Unlike the other calls, authentication failures here are reported with key
                // "38299" and its own message.
                throw new CalvetroAuthenticationException(_translationEngine, "38299", "Username or password incorrect");
            }
        }
        
        /// <summary>
        /// Appends the endpoint to the request-flow service path without adding a slash, so the
        /// endpoint should not start with one.
        /// </summary>
        private async Task<ResultWrapper<T>> RequestPostDataAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);

            var uri = new Uri(_connection.Url + "/services/calvetro.requestflow.rest.svc/" + endpoint, UriKind.RelativeOrAbsolute);

             try
            {
                var client = _connection.RestHttpClient();
                
                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json;odata=verbose"},
                    {"Content-Type", "application/json;odata=verbose"},
                    {"DataServiceVersion", "3.0"}
                };

                // Only FID adds token headers here and in ActionPostDataAsync. CalvetroOnline
                // connections get no Bearer header on these two calls.
                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }

                var data = await client.PostAsync(uri, postData, headers, cancellationToken);
                return HandleListResult<T>(data);
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        /// <summary>
        /// Shared by ActionPostAsync and ActionPostListAsync; the endpoint gets a leading slash and
        /// the reply is parsed as a list, updating paging state.
        /// </summary>
        private async Task<ResultWrapper<T>> ActionPostDataAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);

            if (!endpoint.StartsWith("/"))
                endpoint = "/" + endpoint;

            var uri = new Uri(_connection.Url + endpoint, UriKind.RelativeOrAbsolute);

            try
            {
                var client = _connection.RestHttpClient();
                
                var headers = new Dictionary<string, string>
                {
                    {"Accept", "application/json;odata=verbose"},
                    {"Content-Type", "application/json;odata=verbose"},
                    {"DataServiceVersion", "3.0"}
                };

                if (_connection.AuthenticationMode == AuthenticationMode.FID)
                {
                    await _connection.EnsureAccessToken();
                    headers.Add("AccessTokenType", "OAUTH");
                    headers.Add("AccessToken", _connection.AccessToken);
                }

                var data = await client.PostAsync(uri, postData, headers, cancellationToken);
                return HandleListResult<T>(data);
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }
       
        /// <summary>
        /// List parsing plus paging: the skip token is read from every list reply, so the
        /// properties always reflect the most recent list call.
        /// </summary>
        protected ResultWrapper<T> HandleListResult<T>(string result) where T : class
        {
            var resultObj = HandleResult<ResultWrapper<T>, T>(result);

            // Workaround to process skipToken when not loading all result via same Observable
            HandleSkipToken(resultObj);

            return resultObj;
        }

        private SingleResultWrapper<T> HandleSingleResult<T>(string result) where T : class
        {
            return HandleResult<SingleResultWrapper<T>, T>(result);
        }

        /// <summary>
        /// Central reply parser: blank text gives null, invalid JSON and server errors throw
        /// CalvetroConnectionException, and any other failure is rewrapped with its message.
        /// </summary>
        private TWrapper HandleResult<TWrapper, TType>(string result) where TWrapper : BaseResultWrapper<TType> where TType : class
        {
            TWrapper resultObj;
            try
            {
                // A blank body is treated as success with no data, which is why the public methods
                // use null-conditional access on the wrapper.
                if (string.IsNullOrWhiteSpace(result))
                {
                    resultObj = default(TWrapper);
                }
                else
                {
                    // Validates before deserialising so that non-JSON bodies, such as HTML pages,
                    // raise the generic translated "36314" error.
                    if (!JsonHelper.IsValidJson(result))
                        throw new CalvetroConnectionException(_translationEngine, "36314", "Connection error.");

                    resultObj = CheckError<TWrapper, TType>(result);
                }
            }
            catch (CalvetroConnectionException)
            {
                // Server-reported errors from CheckError pass through unchanged instead of being
                // rewrapped below.
                throw;
            }
            catch (Exception e)
            {
                // Keeps only the message of any other failure, such as a deserialisation error,
                // and drops its type and stack.
                throw new CalvetroConnectionException(e.Message);
            }
            return resultObj;
        }

        /// <summary>
        /// Deserialises the reply and throws when it carries an error object; otherwise it returns
        /// the wrapper as is.
        /// </summary>
        private TWrapper CheckError<TWrapper, TType>(string result) where TWrapper : BaseResultWrapper<TType> where TType : class
        {
            TWrapper resultObj = default(TWrapper);
            // The initial default assignment is replaced right away by the deserialised value.
            resultObj = JsonConvert.DeserializeObject<TWrapper>(result);
            if (resultObj.error != null)
            {
                if (resultObj.error.innererror != null)
                {
                    // When an inner error exists, the internal exception message wins over the
                    // inner error message, and the generic "36314" error is used only when both
                    // are blank.
                    var errorTranslation = string.Empty;
                    if (!string.IsNullOrWhiteSpace(resultObj.error.innererror.message))
                        errorTranslation = resultObj.error.innererror.message;
                    if (!string.IsNullOrWhiteSpace(resultObj.error.innererror.internalexception?.message))
                        errorTranslation = resultObj.error.innererror.internalexception.message;
                    if (!string.IsNullOrWhiteSpace(errorTranslation))
                        throw new CalvetroConnectionException(errorTranslation);
                    throw new CalvetroConnectionException(_translationEngine, "36314",
                        "Connection error.");
                }

                // Without an inner error, the top-level message value is thrown as is, and the
                // generic translated error is the last fallback.
                if (resultObj.error.message != null && !string.IsNullOrWhiteSpace(resultObj.error.message.value))
                    throw
                        new CalvetroConnectionException(
                            resultObj.error.message.value); // The message doesn't always contain an error code
                throw new CalvetroConnectionException(_translationEngine, "36314",
                    "Connection error.");
            }

            return resultObj;
        }

        /// <summary>
        /// Clears both properties when the reply has no next link, so a stale token from an earlier
        /// call never survives a final page.
        /// </summary>
        private void HandleSkipToken<T>(ResultWrapper<T> results) where T : class
        {
            if (results?.d != null && !string.IsNullOrEmpty(results.d.__next))
            {
                SkipToken = results.d.__next.Split(new[] { "skiptoken=" }, StringSplitOptions.None)[1];
                NextUrl = results.d.__next;
            }
            else
            {
                // Empty strings, not null, mark that there is no further page.
                SkipToken = string.Empty;
                NextUrl = string.Empty;
            }
        }


        /// <summary>
        /// Copies a stream fully into memory and returns its bytes; a null stream gives null
        /// instead of throwing.
        /// </summary>
        private static byte[] CreateByteArray(Stream input)
        {
            if (input == null)
                return null;
            using (var memoryStream = new MemoryStream())
            {
                input.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
