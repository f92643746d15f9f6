using System.Net;
using System.Net.Http;

namespace CyveTix.Helpers;

/// <summary>
/// Creates the handler under every HttpClient of the app; callers set credentials, cookies and
/// proxy on it.
/// </summary>
public static class HttpHandlerFactory
{
    public static HttpClientHandler Create()
    {
        return new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        };
    }
}
