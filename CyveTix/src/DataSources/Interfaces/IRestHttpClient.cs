/*
 * HTTP client contract, set up through Init with credentials, user agent, a self-signed
 * certificate flag, a URL, an authentication scheme and a proxy. Each request takes a Uri, a
 * dictionary of extra headers and a cancellation token. GetBytesAsync returns the body as bytes;
 * every other request returns it as a string. IWebHttpClient.Init receives an instance of this
 * client.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTix.DataSources.Interfaces;

public interface IRestHttpClient
{
    void Clear();

    void Init(NetworkCredential credentials, string userAgent, bool allowSelfSignedCertificates, string url, string authenticationScheme, WebProxy proxy);

    void ResetClient();

    /// <summary>
    /// Returned as object, so callers must cast it to the concrete cookie container type.
    /// </summary>
    object GetCookieContainer();

    Task<string> GetAsync(System.Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken);

    Task<byte[]> GetBytesAsync(System.Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken);

    Task<string> PostAsync(System.Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken);

    Task<string> PutAsync(System.Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken);

    /// <summary>
    /// Uploads a single stream under the given file name and returns the response text.
    /// </summary>
    Task<string> PostImageAsync(System.Uri uri, Stream postStream, string fileName, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken);
}
