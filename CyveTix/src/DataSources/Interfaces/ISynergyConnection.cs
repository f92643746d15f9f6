/*
 * Holds one server connection's sign-in state: mode, scheme, URL, credentials and access and
 * refresh tokens with their expiry. Separate Create methods build the connection for each sign-in
 * route: demo, username and password, Auth0, WAAD, EOL and an EOL debug route. RestHttpClient and
 * WebHttpClient then hand out the two HTTP clients.
 */
using System;
using System.Threading.Tasks;
namespace CyveTix.DataSources.Interfaces;
using System.Net;

public interface ISynergyConnection
{
    /// <summary>
    /// OAuth, Token and EnterpriseIdentity share FID's value, so comparing against any of them
    /// matches FID.
    /// </summary>
    AuthenticationMode AuthenticationMode { get; set; }

    string AuthenticationScheme { get; set; }

    string Url { get; }

    NetworkCredential Credentials { get; }

    string AccessToken { get; set; }

    string RefreshToken { get; set; }

    DateTime AccessTokenExpiresOn { get; set; }

    /// <summary>
    /// The demo route alone returns a bool for success.
    /// </summary>
    Task<bool> CreateDemoConnection(UserAgentBuilder userAgentBuilder, NetworkCredential demoCredentials);

    /// <summary>
    /// Synchronous, and takes the username and password directly along with the scheme.
    /// </summary>
    void CreateConnection(string url, string username, string password, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder, string authenticationScheme);

    /// <summary>
    /// The Auth0 and WAAD overloads pair up: one signs in from a stored refresh token, the other
    /// from an authorization code with a code verifier and grant type.
    /// </summary>
    Task CreateAuth0Connection(string url, string auth0Url, string refreshToken, string clientId, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder);

    Task CreateAuth0Connection(string url, string auth0Url, string code, string codeVerifier, string grantType, string clientId, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder);

    Task CreateWAADConnection(string url, string authority, string refreshToken, string clientId, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder);

    /// <summary>
    /// The code-based WAAD route also takes a resource, which the Auth0 route does not.
    /// </summary>
    Task CreateWAADConnection(string url, string authority, string code, string codeVerifier, string grantType, string clientId, string resource, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder);

    /// <summary>
    /// The EOL route uses a client secret and a redirect URI, and takes no self-signed certificate
    /// flag.
    /// </summary>
    Task CreateEOLConnection(string url, string clientId, string clientSecret, string oAuthCode, string redirectUri, string grantType, UserAgentBuilder userAgentBuilder);

    /// <summary>
    /// Synchronous username and password route for EOL with no certificate flag.
    /// </summary>
    void CreateEOLDebugConnection(string url, string username, string password, UserAgentBuilder userAgentBuilder);

    /// <summary>
    /// Has the same signature as IWebHttpClient.EnsureFIDCookie.
    /// </summary>
    Task<CookieCollection> EnsureFIDCookie();

    Task EnsureAccessToken();

    void ClearCredentials();

    IRestHttpClient RestHttpClient();

    IWebHttpClient WebHttpClient();
}
