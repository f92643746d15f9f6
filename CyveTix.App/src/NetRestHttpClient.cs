/*
 * Wraps System.Net.Http.HttpClient to send GET, POST, PUT and multipart image uploads, returning
 * response bodies as strings or bytes. Init stores credentials, user agent, proxy and the
 * certificate option, then Reset builds a single shared client whose handler comes from GetFilter
 * and owns a fresh cookie container. Each public method forwards to an internal method that builds
 * the request, traces it when HTTP tracing is on, sends it, reads and traces the body, and checks
 * the status. A cancellation that the caller's token did not ask for is retried once; any call
 * made before Init, or after Clear, returns null without sending anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using WebProxy = CyveTix.DataSources.WebProxy;
using CyveTix.DataSources.Interfaces;
using CyveTix.Diagnostics;
using CyveTix.Helpers;

namespace CyveTix.App
{
    /// <summary>
    /// Holds one HttpClient at a time; replacing it through Reset also replaces the cookie
    /// container, so callers must not keep a container reference across resets.
    /// </summary>
    public class NetRestHttpClient : IRestHttpClient
    {
        /// <summary>
        /// Null until Init runs and again after Clear; every request method tests it and quietly
        /// returns null while it is null.
        /// </summary>
        private HttpClient _client;
        private string _userAgent;

        /// <summary>
        /// Replaced by GetFilter on every reset, so cookies from earlier requests do not carry over
        /// to a rebuilt client.
        /// </summary>
        private CookieContainer _cookieContainer;
        /// <summary>
        /// Kept so ResetClient can rebuild the handler with the same login without the caller
        /// passing it again.
        /// </summary>
        private NetworkCredential _credentials;
        private string _authenticationScheme;

        private WebProxy _proxy;
        private bool _allowSelfSignedCertificates;

        #region IRestHttpClient implementation

        /// <summary>
        /// Disposes the client but keeps all settings, so ResetClient can rebuild it later;
        /// requests made in between return null.
        /// </summary>
        public void Clear()
        {
            _client?.Dispose();
            _client = null;
        }

        /// <summary>
        /// Must run before any request, because it is the first place the client gets built;
        /// settings are stored first since Reset and GetFilter read them from the fields.
        /// </summary>
        public void Init(NetworkCredential credentials, string userAgent, bool allowSelfSignedCertificates, string url, string authenticationScheme, WebProxy proxy)
        {
            _userAgent = userAgent;
            _credentials = credentials;
            _authenticationScheme = authenticationScheme;
            _proxy = proxy;
            _allowSelfSignedCertificates = allowSelfSignedCertificates;
            Reset(_credentials, _authenticationScheme);
        }

        /// <summary>
        /// Rebuilds the client from the stored settings, discarding cookies and any open
        /// connections held by the old handler.
        /// </summary>
        public void ResetClient()
        {
            Reset(_credentials, _authenticationScheme);
        }

        /// <summary>
        /// Returned as object; the reference is only current until the next Init or ResetClient,
        /// which each create a new container.
        /// </summary>
        public object GetCookieContainer()
        {
            return _cookieContainer;
        }

        public Task<string> GetAsync(Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken)
        {
            return GetInternal(uri, additionalHeaders, cancellationToken, true);
        }

        public Task<byte[]> GetBytesAsync(Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken)
        {
            return GetBytesInternal(uri, additionalHeaders, cancellationToken, true);
        }

        public Task<string> PostAsync(Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken)
        {
            return PostInternal(uri, postData, additionalHeaders, cancellationToken, true);
        }

        public Task<string> PutAsync(Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken)
        {
            return PutInternal(uri, postData, additionalHeaders, cancellationToken, true);
        }

        public Task<string> PostImageAsync(Uri uri, Stream postStream, string fileName, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken)
        {
            return PostImageInternal(uri, postStream, fileName, additionalHeaders, cancellationToken, true);
        }

        #endregion IRestHttpClient implementation

        #region Internal methods

        /// <summary>
        /// The firstCall flag limits recursion to one extra attempt: the public method passes true
        /// and the retry passes false, so a second unrequested cancellation is rethrown.
        /// </summary>
        private async Task<string> GetInternal(Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken, bool firstCall)
        {
            try
            {
                if (_client != null)
                {
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
                    var headers = requestMessage.Headers;
                    // Add validates the value, unlike the extra headers below, so the user agent
                    // must be a well-formed header value.
                    headers.Add("User-Agent", _userAgent);
                    if (additionalHeaders != null)
                    {
                        foreach (var keyValue in additionalHeaders)
                        {
                            // Headers are added unvalidated; a content header such as Content-Type
                            // is refused by request headers, so TryAddWithoutValidation returns
                            // false and it is dropped for GET.
                            headers.TryAddWithoutValidation(keyValue.Key, keyValue.Value);
                        }
                    }

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteRequest(requestMessage);
                    }

                    // A fresh HttpRequestMessage is built on each attempt because a sent message
                    // cannot be sent again, which is why the retry re-enters this whole method.
                    var response = await _client.SendAsync(requestMessage, cancellationToken);
                    var stringResult = await response.Content.ReadAsStringAsync();
                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteResponse(response, stringResult);
                    }

                    // The status is checked only after the body is read and traced, so failing
                    // responses still show up in the trace with their body text.
                    HttpHelper.CheckStatus(response, stringResult);
                    return stringResult;
                }
            }
            catch (OperationCanceledException)
            {
                // When the caller did cancel, the exception is swallowed here and control falls
                // through to return null instead of rethrowing.
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (firstCall) // retry http
                    {
                        return await GetInternal(uri, additionalHeaders, cancellationToken, false);
                    }

                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Same flow and single retry as GetInternal, but the body is read as raw bytes for binary
        /// downloads.
        /// </summary>
        private async Task<byte[]> GetBytesInternal(Uri uri, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken, bool firstCall)
        {
            try
            {
                if (_client != null)
                {
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
                    var headers = requestMessage.Headers;
                    headers.Add("User-Agent", _userAgent);
                    if (additionalHeaders != null)
                    {
                        foreach (var keyValue in additionalHeaders)
                        {
                            headers.TryAddWithoutValidation(keyValue.Key, keyValue.Value);
                        }
                    }

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteRequest(requestMessage);
                    }

                    var response = await _client.SendAsync(requestMessage, cancellationToken);
                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    if (DebugFunctions.IsHttpTracing)
                    {
                        // Only the byte count is traced, e.g. a 2048-byte image logs "2048", not
                        // its content.
                        HttpTraceHelper.WriteResponse(response, bytes.Length.ToString());
                    }

                    // No body text is passed to the status check here, since the payload may not
                    // be text.
                    HttpHelper.CheckStatus(response);
                    return bytes;
                }
            }
            catch (OperationCanceledException)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (firstCall) // retry http
                    {
                        return await GetBytesInternal(uri, additionalHeaders, cancellationToken, false);
                    }

                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// A Content-Type entry in additionalHeaders is pulled out rather than added to request
        /// headers, because it belongs on the content and would be refused there.
        /// </summary>
        private async Task<string> PostInternal(Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken, bool firstCall)
        {
            try
            {
                if (_client != null)
                {
                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
                    var headers = requestMessage.Headers;
                    headers.Add("User-Agent", _userAgent);

                    var contentType = string.Empty;
                    if (additionalHeaders != null)
                    {
                        foreach (var keyValue in additionalHeaders)
                        {
                            if ("Content-Type".Equals(keyValue.Key, StringComparison.OrdinalIgnoreCase))
                            {
                                contentType = keyValue.Value;
                            }
                            else
                            {
                                headers.TryAddWithoutValidation(keyValue.Key, keyValue.Value);
                            }
                        }
                    }

                    // An empty or whitespace-only body sends no content at all, so the extracted
                    // Content-Type is then unused.
                    if (!string.IsNullOrWhiteSpace(postData))
                    {
	                    if (string.IsNullOrWhiteSpace(contentType))
	                    {
		                    contentType = "application/json";
	                    }

	                    // StringContent sets its own text/plain type with a charset; removing it
	                    // and adding the caller's value unvalidated sends that value exactly as
	                    // given, e.g. "application/json" with no charset appended.
	                    var content = new StringContent(postData, System.Text.Encoding.UTF8);
	                    content.Headers.Remove("Content-Type");
	                    content.Headers.TryAddWithoutValidation("Content-Type", contentType);

	                    requestMessage.Content = content;
                    }

                    if (DebugFunctions.IsHttpTracing)
                    {
                        // The raw post data is traced alongside the request because the content
                        // stream is not read back for the trace.
                        HttpTraceHelper.WriteRequest(requestMessage, postData);
                    }

                    var response = await _client.SendAsync(requestMessage, cancellationToken);
                    var stringResult = await response.Content.ReadAsStringAsync();
                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteResponse(response, stringResult);
                    }

                    HttpHelper.CheckStatus(response, stringResult);
                    return stringResult;
                }
            }
            catch (OperationCanceledException)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (firstCall) // retry http
                    {
                        // The retry builds new StringContent from the same string, so the body is
                        // resent in full.
                        return await PostInternal(uri, postData, additionalHeaders, cancellationToken, false);
                    }

                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Mirrors PostInternal with the PUT verb, including the same Content-Type extraction and
        /// application/json default.
        /// </summary>
        private async Task<string> PutInternal(Uri uri, string postData, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken, bool firstCall)
        {
            try
            {
                if (_client != null)
                {
                    var requestMessage = new HttpRequestMessage(HttpMethod.Put, uri);
                    var headers = requestMessage.Headers;
                    headers.Add("User-Agent", _userAgent);

                    var contentType = string.Empty;
                    if (additionalHeaders != null)
                    {
                        foreach (var keyValue in additionalHeaders)
                        {
                            if ("Content-Type".Equals(keyValue.Key, StringComparison.OrdinalIgnoreCase))
                            {
	                            contentType = keyValue.Value;
                            }
                            else
                            {
	                            headers.TryAddWithoutValidation(keyValue.Key, keyValue.Value);
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(postData))
                    {
	                    if (string.IsNullOrWhiteSpace(contentType))
	                    {
		                    contentType = "application/json";
	                    }

	                    var content = new StringContent(postData, System.Text.Encoding.UTF8);
	                    content.Headers.Remove("Content-Type");
	                    content.Headers.TryAddWithoutValidation("Content-Type", contentType);

	                    requestMessage.Content = content;
                    }

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteRequest(requestMessage, postData);
                    }

                    var response = await _client.SendAsync(requestMessage, cancellationToken);
                    var stringResult = await response.Content.ReadAsStringAsync();
                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteResponse(response, stringResult);
                    }

                    HttpHelper.CheckStatus(response, stringResult);
                    return stringResult;
                }
            }
            catch (OperationCanceledException)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (firstCall) // retry http
                    {
                        return await PutInternal(uri, postData, additionalHeaders, cancellationToken, false);
                    }

                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends the stream as one multipart form part named "file"; an empty or null stream sends
        /// a POST with no body.
        /// </summary>
        private async Task<string> PostImageInternal(Uri uri, Stream postStream, string fileName, Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken, bool firstCall)
        {
            try
            {
                if (_client != null)
                {
                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
                    var headers = requestMessage.Headers;
                    headers.Add("User-Agent", _userAgent);
                    var contentType = string.Empty;
                    if (additionalHeaders != null)
                    {
                        foreach (var keyValue in additionalHeaders)
                        {
                            if ("Content-Type".Equals(keyValue.Key, StringComparison.OrdinalIgnoreCase))
                            {
                                contentType = keyValue.Value;
                            }
                            else
                            {
                                headers.TryAddWithoutValidation(keyValue.Key, keyValue.Value);
                            }
                        }
                    }

                    // Length is read before anything else, so the stream must support seeking; a
                    // zero-length stream is treated like no stream.
                    if (postStream != null && postStream.Length > 0)
                    {
                        // Rewinds before each attempt, so the retry after an unrequested
                        // cancellation uploads from the start rather than from where the first
                        // attempt stopped.
                        postStream.Position = 0;

                        if (string.IsNullOrWhiteSpace(contentType))
                        {
                            // The default applies only to the file part; the multipart envelope
                            // keeps its own multipart/form-data type with the boundary.
                            contentType = "image/jpeg";
                        }

                        // A new GUID per request gives a boundary string that will not occur
                        // inside the image bytes.
                        var boundary = Guid.NewGuid();
                        var multipartFormDataContent = new MultipartFormDataContent($"{boundary}");
                        
                        // Workaround according to https://stackoverflow.com/questions/19612027/why-does-asp-net-web-api-fail-when-mimemultiparts-lack-content-disposition:
                        var streamContent = new StreamContent(postStream);
                        // The part's type is set without validation so a caller-supplied value
                        // passes through unchanged.
                        streamContent.Headers.TryAddWithoutValidation("Content-Type", contentType);
                        multipartFormDataContent.Add(streamContent, "file", fileName);
                        requestMessage.Content = multipartFormDataContent;
                    }

                    if (DebugFunctions.IsHttpTracing)
                    {
                        // No post data is passed here, so binary image content is not written into
                        // the trace.
                        HttpTraceHelper.WriteRequest(requestMessage);
                    }

                    var response = await _client.SendAsync(requestMessage, cancellationToken);
                    var stringResult = await response.Content.ReadAsStringAsync();

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteResponse(response, stringResult);
                    }

                    HttpHelper.CheckStatus(response, stringResult);
                    return stringResult;
                }
            }
            catch (OperationCanceledException)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (firstCall) // retry http
                    {
                        return await PostImageInternal(uri, postStream, fileName, additionalHeaders, cancellationToken, false);
                    }

                    throw;
                }
            }

            return null;
        }
        #endregion Implementation

        #region Private methods

        /// <summary>
        /// Builds the handler fresh for each client, storing a new cookie container in the field as
        /// a side effect, so it must only be called from Reset.
        /// </summary>
        private HttpClientHandler GetFilter(NetworkCredential credentials, string authenticationScheme)
        {
            _cookieContainer = new CookieContainer();

            var filter = HttpHandlerFactory.Create();

            filter.Credentials = credentials;
            filter.AllowAutoRedirect = true;
            filter.UseCookies = true;
            filter.UseProxy = true;
            filter.CookieContainer = _cookieContainer;
            filter.Proxy = _proxy;
            if (_allowSelfSignedCertificates)
            {
                // Accepts a certificate when there are no errors or only chain errors, which is
                // what a self-signed certificate produces; name mismatches and missing
                // certificates still fail.
                filter.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
                    errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateChainErrors;
            }

            // The comparison is ordinal and case-sensitive, so only exactly "Basic" turns on
            // pre-authentication, letting credentials be sent without waiting for a 401 challenge
            // on each request.
            if ("Basic".Equals(authenticationScheme))
            {
                filter.PreAuthenticate = true;
            }

            return filter;
        }

        /// <summary>
        /// The old client is disposed before the new one is created, so requests still running on
        /// it may be cancelled.
        /// </summary>
        private void Reset(NetworkCredential credentials, string authenticationScheme)
        {
            _client?.Dispose();
            _client = null;

            // The 30-second timeout is what produces the unrequested cancellations that the
            // request methods retry once, so a hung request can take about 60 seconds before
            // failing.
            _client = new HttpClient(GetFilter(credentials, authenticationScheme)) { Timeout = TimeSpan.FromSeconds(30) };
        }

        #endregion Private methods
    }
}
