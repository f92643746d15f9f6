/*
 * Holds one server session and the two HTTP clients that carry it. Every Create method goes
 * through Start, which clears any tokens and sets up both clients again. The token variants then
 * call StartToken, which also records the token endpoint, client id and resource, and then post
 * either an authorization code or, through RenewAccessToken, a refresh token to RequestToken.
 * EnsureAccessToken must be awaited before token-based calls, and it does nothing in credential
 * modes because their _tokenEndpoint stays null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using Newtonsoft.Json.Linq;

namespace CyveTix.DataSources
{
    /// <summary>
    /// The session with the user's server: its address, how the user signs in, and the REST and web
    /// clients set up for it. User name and password ride on the clients' handlers; the token modes
    /// keep an access token that the data sources send, renewed from the refresh token when it is
    /// empty or expired.
    /// </summary>
    public class SynergyConnection : ISynergyConnection
    {
        /// <summary>
        /// The demo site; the ServerUrl setting points the demo elsewhere.
        /// </summary>
        private const string DemoUrl = "https://synergy.demo.hosted.example";

        private readonly IRestHttpClient _restHttpClient;
        private readonly IWebHttpClient _webHttpClient;
        private readonly ICoreSettings _settings;

        /// <summary>
        /// Set only by StartToken. When it is null the session uses credentials, and
        /// EnsureAccessToken skips renewal.
        /// </summary>
        private string _tokenEndpoint;
        private string _clientId;
        /// <summary>
        /// Sent as the resource field only when non-empty, and only the code-grant WAAD overload
        /// supplies one.
        /// </summary>
        private string _resource;
        private string _userAgent;
        /// <summary>
        /// Kept so RequestToken can set up the web client again with the same certificate setting.
        /// </summary>
        private bool _allowSelfSignedCertificates;

        public SynergyConnection(IRestHttpClient restHttpClient, IWebHttpClient webHttpClient, ICoreSettings settings)
        {
            _restHttpClient = restHttpClient;
            _webHttpClient = webHttpClient;
            _settings = settings;
        }

        public AuthenticationMode AuthenticationMode { get; set; }

        public string AuthenticationScheme { get; set; }

        public string Url { get; private set; }

        public NetworkCredential Credentials { get; private set; }

        /// <summary>
        /// Setting it to null makes the next EnsureAccessToken call renew the token.
        /// </summary>
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        /// <summary>
        /// A UTC time written by RequestToken and compared with DateTime.UtcNow.
        /// </summary>
        public DateTime AccessTokenExpiresOn { get; set; }

        public async Task<bool> CreateDemoConnection(UserAgentBuilder userAgentBuilder, NetworkCredential demoCredentials)
        {
            // An empty or whitespace ServerUrl falls back to the demo site; any other value is
            // used as it is.
            var url = string.IsNullOrWhiteSpace(_settings.ServerUrl) ? DemoUrl : _settings.ServerUrl;
            CreateConnection(url, demoCredentials.UserName, demoCredentials.Password, false, userAgentBuilder, "Basic");
            try
            {
                // A probe request: the demo counts as reachable only if the reply body is not
                // blank.
                var reply = await _restHttpClient.GetAsync(new Uri(Url + "/services/calvetro.entity.rest.svc/"),
                    new Dictionary<string, string> { { "Accept", "application/json" } }, CancellationToken.None);
                return !string.IsNullOrWhiteSpace(reply);
            }
            catch (Exception)
            {
                // Any failure, including a malformed ServerUrl rejected by new Uri, returns false
                // instead of throwing. The connection created above stays in place.
                return false;
            }
        }

        public void CreateConnection(string url, string username, string password, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder, string authenticationScheme)
        {
            Start(url, AuthenticationMode.Credentials, new NetworkCredential(username, password), allowSelfSignedCertificates, userAgentBuilder, authenticationScheme);
        }

        public Task CreateAuth0Connection(string url, string auth0Url, string refreshToken, string clientId, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder)
        {
            StartToken(url, auth0Url.TrimEnd('/') + "/oauth/token", clientId, null, allowSelfSignedCertificates, userAgentBuilder);
            // This must come after StartToken, because Start clears RefreshToken; in the other
            // order RenewAccessToken would find no token and throw.
            RefreshToken = refreshToken;
            return RenewAccessToken();
        }

        public Task CreateAuth0Connection(string url, string auth0Url, string code, string codeVerifier, string grantType, string clientId, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder)
        {
            StartToken(url, auth0Url.TrimEnd('/') + "/oauth/token", clientId, null, allowSelfSignedCertificates, userAgentBuilder);
            // A code grant needs no stored refresh token; RequestToken keeps the refresh token the
            // service returns.
            return RequestToken(CodeGrant(url, code, codeVerifier, grantType));
        }

        public Task CreateWAADConnection(string url, string authority, string refreshToken, string clientId, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder)
        {
            // The WAAD authority uses the /oauth2/token path, and this overload sends no resource.
            StartToken(url, authority.TrimEnd('/') + "/oauth2/token", clientId, null, allowSelfSignedCertificates, userAgentBuilder);
            RefreshToken = refreshToken;
            return RenewAccessToken();
        }

        public Task CreateWAADConnection(string url, string authority, string code, string codeVerifier, string grantType, string clientId, string resource, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder)
        {
            StartToken(url, authority.TrimEnd('/') + "/oauth2/token", clientId, resource, allowSelfSignedCertificates, userAgentBuilder);
            return RequestToken(CodeGrant(url, code, codeVerifier, grantType));
        }

        /// <summary>
        /// Nothing in the apps signs in to Calvetro Online, and its token service is not known.
        /// </summary>
        public Task CreateEOLConnection(string url, string clientId, string clientSecret, string oAuthCode, string redirectUri, string grantType, UserAgentBuilder userAgentBuilder)
        {
            throw new NotSupportedException("Calvetro Online sign-in is not supported.");
        }

        public void CreateEOLDebugConnection(string url, string username, string password, UserAgentBuilder userAgentBuilder)
        {
            // Basic credentials in CalvetroOnline mode, with self-signed certificates always
            // refused.
            Start(url, AuthenticationMode.CalvetroOnline, new NetworkCredential(username, password), false, userAgentBuilder, "Basic");
        }

        public async Task<CookieCollection> EnsureFIDCookie()
        {
            // The token is renewed first because RequestToken hands each new token to the web
            // client, which then fetches the cookie.
            await EnsureAccessToken();
            return await _webHttpClient.EnsureFIDCookie();
        }

        /// <summary>
        /// An empty token (the apps empty it on resume) or one past its expiry is renewed.
        /// </summary>
        public async Task EnsureAccessToken()
        {
            if (_tokenEndpoint == null)
                return;
            // Worked example: a token stored with expires_in 3600 at time T is renewed on the
            // first call at or after T plus 3600 seconds. If no refresh token is held, the call
            // fails with a TokenException.
            if (string.IsNullOrEmpty(AccessToken) || DateTime.UtcNow >= AccessTokenExpiresOn)
                await RenewAccessToken();
        }

        public void ClearCredentials()
        {
            Credentials = null;
            AccessToken = null;
            RefreshToken = null;
            AccessTokenExpiresOn = DateTime.MinValue;
            // Once cleared, EnsureAccessToken does nothing until a new connection is created.
            // AccessTokenExpiresOn is set to MinValue, so any later expiry check sees the token as
            // expired.
            _tokenEndpoint = null;
            _restHttpClient.Clear();
            _webHttpClient.Clear();
        }

        public IRestHttpClient RestHttpClient()
        {
            return _restHttpClient;
        }

        public IWebHttpClient WebHttpClient()
        {
            return _webHttpClient;
        }

        private void Start(string url, AuthenticationMode mode, NetworkCredential credentials, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder, string authenticationScheme)
        {
            // Each call replaces the previous session entirely, including any tokens.
            Url = url;
            AuthenticationMode = mode;
            AuthenticationScheme = authenticationScheme;
            Credentials = credentials;
            AccessToken = null;
            RefreshToken = null;
            _tokenEndpoint = null;
            _userAgent = userAgentBuilder.UserAgent;
            _allowSelfSignedCertificates = allowSelfSignedCertificates;
            // Only the REST client gets the authentication scheme; the web client is given the
            // REST client as well.
            _restHttpClient.Init(credentials, _userAgent, allowSelfSignedCertificates, url, authenticationScheme, null);
            _webHttpClient.Init(credentials, _userAgent, allowSelfSignedCertificates, url, null, _restHttpClient, null);
        }

        private void StartToken(string url, string tokenEndpoint, string clientId, string resource, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder)
        {
            // Token modes carry no credentials and an empty scheme; the access token reaches the
            // web client later, in RequestToken.
            Start(url, AuthenticationMode.FID, null, allowSelfSignedCertificates, userAgentBuilder, string.Empty);
            // This is set after Start because Start sets the endpoint to null.
            _tokenEndpoint = tokenEndpoint;
            _clientId = clientId;
            _resource = resource;
        }

        private Dictionary<string, string> CodeGrant(string url, string code, string codeVerifier, string grantType)
        {
            // RequestToken later adds client_id, and sometimes resource, to this dictionary.
            return new Dictionary<string, string>
            {
                { "grant_type", grantType },
                { "code", code },
                { "code_verifier", codeVerifier },
                // The sign-in page returns to the server's own address.
                { "redirect_uri", url }
            };
        }

        private Task RenewAccessToken()
        {
            // RenewAccessToken is not async, so this exception is thrown straight to the caller
            // instead of through the returned Task. In EnsureAccessToken it still surfaces through
            // that method's task.
            if (string.IsNullOrEmpty(RefreshToken))
                throw new TokenException("There is no refresh token; please log in again.");
            return RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", RefreshToken }
            });
        }

        /// <summary>
        /// Posts a grant to the token service and keeps the tokens it hands out. A new refresh token,
        /// when given, replaces the stored one.
        /// </summary>
        private async Task RequestToken(Dictionary<string, string> grant)
        {
            // This changes the caller's dictionary. The indexer overwrites any client_id already
            // present.
            grant["client_id"] = _clientId;
            if (!string.IsNullOrEmpty(_resource))
                grant["resource"] = _resource;

            JObject token;
            try
            {
                // The token request uses its own HttpClient and sends only the user agent and the
                // form-encoded grant.
                using (var client = new HttpClient())
                {
                    // TryAddWithoutValidation accepts a user agent that the strict header parser
                    // would reject.
                    client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", _userAgent);
                    var response = await client.PostAsync(_tokenEndpoint, new FormUrlEncodedContent(grant));
                    var content = await response.Content.ReadAsStringAsync();
                    // On failure the message carries the status code and reason, for example "400
                    // Bad Request".
                    if (!response.IsSuccessStatusCode)
                        throw new TokenException($"{(int)response.StatusCode} {response.ReasonPhrase}");
                    token = JObject.Parse(content);
                }
            }
            catch (TokenException)
            {
                // A TokenException thrown above passes through unchanged.
                throw;
            }
            catch (Exception e)
            {
                // Network errors, or a body that is not valid JSON, are wrapped so that callers
                // only need to catch TokenException.
                throw new TokenException(e.Message, e);
            }

            // The token is stored and sent to the web client even when the field is missing, in
            // which case it is null.
            AccessToken = (string)token["access_token"];
            // When expires_in is missing it defaults to 3600 seconds; a value of 1800 makes the
            // token expire 30 minutes after this point.
            var expiresIn = double.Parse((string)token["expires_in"] ?? "3600", CultureInfo.InvariantCulture);
            AccessTokenExpiresOn = DateTime.UtcNow.AddSeconds(expiresIn);
            // The web client signs in to the pages with the token it was given, so it gets each new one.
            _webHttpClient.Init(null, _userAgent, _allowSelfSignedCertificates, Url, AccessToken, _restHttpClient, null);
            if (!string.IsNullOrEmpty((string)token["refresh_token"]))
            {
                RefreshToken = (string)token["refresh_token"];
                // The new refresh token is saved to the settings as well as kept in memory.
                await _settings.SetRefreshToken(RefreshToken);
            }
        }
    }
}
