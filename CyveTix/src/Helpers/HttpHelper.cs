using System.Net;
using System.Net.Http;
using CyveTix.Exceptions;

namespace CyveTix.Helpers;

public static class HttpHelper
{
    /// <summary>
    /// Raises the exception that belongs to an error status: 401 an authentication error, 403
    /// forbidden, 404 not found. Any other error status raises a connection error, unless its body
    /// is JSON: that is the server's own error message, which the data sources read and raise.
    /// </summary>
    public static void CheckStatus(HttpResponseMessage response, string content = null)
    {
        if (response.IsSuccessStatusCode)
            return;

        var reason = $"{(int)response.StatusCode} {response.ReasonPhrase}";
        switch (response.StatusCode)
        {
            case HttpStatusCode.Unauthorized:
                throw new CalvetroAuthenticationException(reason);
            case HttpStatusCode.Forbidden:
                throw new ForbiddenException(reason);
            case HttpStatusCode.NotFound:
                throw new EntityNotFoundException(reason);
        }

        if (!JsonHelper.IsValidJson(content))
            throw new CalvetroConnectionException(reason);
    }
}
