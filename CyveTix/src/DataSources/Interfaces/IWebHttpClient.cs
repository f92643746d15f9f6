/*
 * Second HTTP client contract whose Init also takes an access token and an IRestHttpClient. It
 * offers Cancel, multi-file upload with progress and FID cookie handling. Single requests match
 * the REST client's shape: a Uri, extra headers and a cancellation token.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
namespace CyveTix.DataSources.Interfaces;

public interface IWebHttpClient
{
    void Clear();

    void Init(NetworkCredential credentials, string userAgent, bool allowSelfSignedCertificates, string url, string accessToken, IRestHttpClient restHttpClient, WebProxy proxy);

    void Cancel();

    Task<string> GetAsync(System.Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken);

    Task<byte[]> GetBytesAsync(System.Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken);

    Task<string> PostAsync(System.Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken);

    Task<string> PostImageAsync(System.Uri uri, Stream postStream, string fileName, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken);

    /// <summary>
    /// Takes streams and file names as two separate lists, reports progress to the listener and
    /// returns the response text.
    /// </summary>
    Task<string> PostImages(System.Uri uri, List<Stream> files, List<string> fileNames, Dictionary<string, string> additionalHeaders, IUploadProgress progressListener, CancellationToken cancellationToken);

    /// <summary>
    /// Matches ISynergyConnection.EnsureFIDCookie and returns the cookies as a CookieCollection.
    /// </summary>
    Task<CookieCollection> EnsureFIDCookie();
}
