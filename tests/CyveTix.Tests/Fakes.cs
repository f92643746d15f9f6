/*
 * Provides hand-written test doubles for the data-source tests. FakeRestClient records each
 * request and answers it through Reply; FakeConnection hands that one client out and supports
 * nothing else. FakeReachability always reports Status, and MemorySettings keeps settings as
 * strings in memory. FolderSQLite puts databases in a new temporary folder, and FakeWebClient
 * keeps only the access token it was given. Calls the tests never make throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Newtonsoft.Json;

namespace CyveTix.Tests;

/// <summary>
/// One request as the data source handed it to the REST client.
/// </summary>
public record SentRequest(string Method, Uri Uri, string Body, Dictionary<string, string> Headers);

/// <summary>
/// Stands in for the app's REST client: records each request and answers it with Reply.
/// </summary>
public class FakeRestClient : IRestHttpClient
{
    /// <summary>
    /// Every request is appended in the order it was made, so counts and order can be asserted.
    /// </summary>
    public List<SentRequest> Sent { get; } = new List<SentRequest>();

    /// <summary>
    /// By default every request is answered with an empty string.
    /// </summary>
    public Func<SentRequest, string> Reply { get; set; } = _ => string.Empty;

    private Task<string> Answer(string method, Uri uri, string body, Dictionary<string, string> headers)
    {
        // Headers are copied, and null becomes empty, so the record does not change if the caller
        // reuses its dictionary and tests can read Headers without a null check.
        var request = new SentRequest(method, uri, body, new Dictionary<string, string>(headers ?? new Dictionary<string, string>()));
        Sent.Add(request);
        // Reply runs synchronously, so an exception from it is thrown by the call itself rather
        // than through the returned task.
        return Task.FromResult(Reply(request));
    }

    public Task<string> GetAsync(Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) => Answer("GET", uri, null, additionalHeaders);

    public Task<string> PostAsync(Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) => Answer("POST", uri, postData, additionalHeaders);

    public Task<string> PutAsync(Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) => Answer("PUT", uri, postData, additionalHeaders);

    /// <summary>
    /// Byte downloads and image posts throw at once, and the returned task is never created.
    /// </summary>
    public Task<byte[]> GetBytesAsync(Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) => throw new NotSupportedException();

    public Task<string> PostImageAsync(Uri uri, Stream postStream, string fileName, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) => throw new NotSupportedException();

    public void Clear() { }

    public void Init(NetworkCredential credentials, string userAgent, bool allowSelfSignedCertificates, string url, string authenticationScheme, CyveTix.DataSources.WebProxy proxy) { }

    public void ResetClient() { }

    public object GetCookieContainer() => null;
}

/// <summary>
/// A session on Url that hands out the fake REST client.
/// </summary>
public class FakeConnection : ISynergyConnection
{
    public FakeConnection(string url, FakeRestClient client)
    {
        Url = url;
        Client = client;
    }

    public FakeRestClient Client { get; }

    public AuthenticationMode AuthenticationMode { get; set; } = AuthenticationMode.Credentials;
    public string AuthenticationScheme { get; set; }
    public string Url { get; }
    /// <summary>
    /// Credentials is always null for this connection.
    /// </summary>
    public NetworkCredential Credentials => null;
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
    public DateTime AccessTokenExpiresOn { get; set; }

    /// <summary>
    /// The same client is returned each time, so every request made through the connection lands in
    /// one Sent list.
    /// </summary>
    public IRestHttpClient RestHttpClient() => Client;

    /// <summary>
    /// The token check completes at once and never touches AccessToken.
    /// </summary>
    public Task EnsureAccessToken() => Task.CompletedTask;

    /// <summary>
    /// Every way of creating a connection throws; the login tests use
    /// Fake&lt;ISynergyConnection&gt; instead.
    /// </summary>
    public Task<bool> CreateDemoConnection(UserAgentBuilder userAgentBuilder, NetworkCredential demoCredentials) => throw new NotSupportedException();
    public void CreateConnection(string url, string username, string password, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder, string authenticationScheme) => throw new NotSupportedException();
    public Task CreateAuth0Connection(string url, string auth0Url, string refreshToken, string clientId, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder) => throw new NotSupportedException();
    public Task CreateAuth0Connection(string url, string auth0Url, string code, string codeVerifier, string grantType, string clientId, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder) => throw new NotSupportedException();
    public Task CreateWAADConnection(string url, string authority, string refreshToken, string clientId, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder) => throw new NotSupportedException();
    public Task CreateWAADConnection(string url, string authority, string code, string codeVerifier, string grantType, string clientId, string resource, bool allowSelfSignedCertificates, UserAgentBuilder userAgentBuilder) => throw new NotSupportedException();
    public Task CreateEOLConnection(string url, string clientId, string clientSecret, string oAuthCode, string redirectUri, string grantType, UserAgentBuilder userAgentBuilder) => throw new NotSupportedException();
    public void CreateEOLDebugConnection(string url, string username, string password, UserAgentBuilder userAgentBuilder) => throw new NotSupportedException();
    public Task<CookieCollection> EnsureFIDCookie() => throw new NotSupportedException();
    public void ClearCredentials() { }
    public IWebHttpClient WebHttpClient() => throw new NotSupportedException();
}

public class FakeReachability : IReachability
{
    /// <summary>
    /// Defaults to Wifi and can be changed between calls.
    /// </summary>
    public NetworkStatus Status { get; set; } = NetworkStatus.Wifi;

    public NetworkStatus GetNetworkStatus() => Status;

    /// <summary>
    /// Handlers are discarded, so ReachabilityChanged never fires.
    /// </summary>
    public event EventHandler<NetworkStatus> ReachabilityChanged { add { } remove { } }
}

/// <summary>
/// Stands in for the device's settings store: values kept as text, objects as JSON.
/// </summary>
public class MemorySettings : ISettings
{
    private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
    private NetworkCredential _credentials;

    /// <summary>
    /// A missing key reads as null, which the typed getters turn into their defaults.
    /// </summary>
    private string Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

    public void SetStringValue(string settingKey, string value) => _values[settingKey] = value;
    public string GetStringValue(string settingKey) => Get(settingKey);
    /// <summary>
    /// Booleans are stored as "True" or "False", which bool.Parse reads back.
    /// </summary>
    public void SetBoolValue(string settingKey, bool value) => _values[settingKey] = value.ToString();
    public bool GetBoolValue(string settingKey) => GetBoolValue(settingKey, false);
    /// <summary>
    /// A key stored by another setter with text such as "yes" makes bool.Parse throw a
    /// FormatException.
    /// </summary>
    public bool GetBoolValue(string settingKey, bool defaultValue) => Get(settingKey) is string value ? bool.Parse(value) : defaultValue;
    /// <summary>
    /// int.ToString and int.Parse both use the current culture, so values round-trip within one
    /// run.
    /// </summary>
    public void SetIntValue(string settingKey, int value) => _values[settingKey] = value.ToString();
    public int GetIntValue(string settingKey) => GetIntValue(settingKey, 0);
    public int GetIntValue(string settingKey, int defaultValue) => Get(settingKey) is string value ? int.Parse(value) : defaultValue;
    public void SetLongValue(string settingKey, long value) => _values[settingKey] = value.ToString();
    /// <summary>
    /// A missing key reads as 0.
    /// </summary>
    public long GetLongValue(string settingKey) => Get(settingKey) is string value ? long.Parse(value) : 0;
    /// <summary>
    /// Credentials live outside _values, so Clear leaves them in place.
    /// </summary>
    public void SetCredentials(NetworkCredential credential) => _credentials = credential;
    public NetworkCredential GetCredentials() => _credentials;
    public void SetObject<T>(string settingKey, T value) => _values[settingKey] = JsonConvert.SerializeObject(value);
    /// <summary>
    /// A missing key gives default(T), which is null for classes and zero-like for structs.
    /// </summary>
    public T GetObject<T>(string settingKey) => Get(settingKey) is string value ? JsonConvert.DeserializeObject<T>(value) : default;
    /// <summary>
    /// The identifier is kept as its ToString text, so the getter returns a string rather than the
    /// object given, and a null value comes back as null.
    /// </summary>
    public void SetPushIdentifier(string settingKey, object value) => _values[settingKey] = value?.ToString();
    public object GetPushIdentifier(string settingKey) => Get(settingKey);
    public void Clear() => _values.Clear();
}

/// <summary>
/// Stands in for the platform's database files: each one in a folder of its own.
/// </summary>
public class FolderSQLite : ISQLite
{
    /// <summary>
    /// Each instance gets a new folder named with a GUID under the temporary path, so its databases
    /// start empty.
    /// </summary>
    private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cyvetix-db-" + Guid.NewGuid())).FullName;

    public SQLite.SQLiteAsyncConnection GetAsyncConnection(string fileName) => new SQLite.SQLiteAsyncConnection(Path.Combine(_folder, fileName));

    public bool DatabaseExists(string fileName) => File.Exists(Path.Combine(_folder, fileName));

    /// <summary>
    /// File.Delete does nothing when the file is absent from this existing folder.
    /// </summary>
    public void DropDataBase(string fileName) => File.Delete(Path.Combine(_folder, fileName));
}

/// <summary>
/// Stands in for the app's web client: keeps the access token it was last given.
/// </summary>
public class FakeWebClient : IWebHttpClient
{
    public string AccessToken { get; private set; }

    /// <summary>
    /// Only the access token is kept; the other arguments are ignored.
    /// </summary>
    public void Init(NetworkCredential credentials, string userAgent, bool allowSelfSignedCertificates, string url, string accessToken, IRestHttpClient restHttpClient, CyveTix.DataSources.WebProxy proxy) => AccessToken = accessToken;

    public void Clear() { }
    public void Cancel() { }
    /// <summary>
    /// Every request method throws, so this client serves only tests that check the token.
    /// </summary>
    public Task<string> GetAsync(Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<byte[]> GetBytesAsync(Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<string> PostAsync(Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<string> PostImageAsync(Uri uri, Stream postStream, string fileName, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<string> PostImages(Uri uri, List<Stream> files, List<string> fileNames, Dictionary<string, string> additionalHeaders, IUploadProgress progressListener, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<CookieCollection> EnsureFIDCookie() => throw new NotSupportedException();
}
