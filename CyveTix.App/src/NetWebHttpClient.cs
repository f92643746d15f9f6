/*
 * Sends GET, POST, single-image and multi-file upload requests through one HttpClient whose
 * handler shares a cookie container, and returns response bodies as strings or bytes. Init must
 * run first: it cancels earlier calls, stores the settings and builds the client, and until then
 * every request method returns null. When an access token is set, each request first runs
 * EnsureFIDCookie, which copies a session cookie from the REST client and sends a token login
 * request when no unexpired cookie with "auth" in its name is found. Every public call links the
 * caller's token to a shared source that Cancel and Init cancel. The string, byte and single-image
 * paths retry once on a timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using WebProxy = CyveTix.DataSources.WebProxy;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Diagnostics;
using CyveTix.Exceptions;
using CyveTix.Helpers;

namespace CyveTix.App
{
    /// <summary>
    /// Holds at most one HttpClient at a time, together with the settings Init stored; all request
    /// methods read these fields and do not lock them.
    /// </summary>
    public class NetWebHttpClient : IWebHttpClient
    {
        /// <summary>
        /// Linked into every public call, so a Cancel stops all calls running at that moment;
        /// Cancel then replaces it, so calls started later are not affected by the earlier cancel.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Created anew in GetFilter and attached to the handler, so cookies that responses set
        /// land here, and EnsureFIDCookie both reads it and adds to it.
        /// </summary>
        private CookieContainer _cookieContainer;
        /// <summary>
        /// Stays null until Init and again after Clear; each request method checks it and returns
        /// null instead of sending.
        /// </summary>
        private HttpClient _client;

        /// <summary>
        /// These fields are assigned in Init. GetFilter reads _proxy and
        /// _allowSelfSignedCertificates, and a non-blank _accessToken turns on the cookie check
        /// before each request.
        /// </summary>
        private string _userAgent;
        private string _url;
        private string _accessToken;
        private WebProxy _proxy;
        private bool _allowSelfSignedCertificates;
        private IRestHttpClient _restHttpClient;

        /// <summary>
        /// Only the client is dropped; the cookie container and cancellation source stay, and later
        /// requests return null until Init runs again.
        /// </summary>
        public void Clear()
        {
            _client?.Dispose();
            _client = null;
        }

        public void Init(NetworkCredential credentials, string userAgent, bool allowSelfSignedCertificates,
            string url, string accessToken, IRestHttpClient restHttpClient, WebProxy proxy)
        {
            // Cancels calls still running on the old client before the fields and the client are
            // replaced beneath them.
            Cancel();

            _userAgent = userAgent;
            _accessToken = accessToken;
            _url = url;
            _restHttpClient = restHttpClient;
            _proxy = proxy;
            _allowSelfSignedCertificates = allowSelfSignedCertificates;

            // The fields are assigned above before GetFilter runs, because it reads the proxy and
            // certificate settings; the new handler also gets a new cookie container, so cookies
            // from the previous session are dropped.
            _client?.Dispose();
            _client = null;
            _client = new HttpClient(GetFilter(credentials));
        }

        /// <summary>
        /// Setting a new source after the cancel lets the next call get a live token; without it
        /// every later call would start already cancelled.
        /// </summary>
        public void Cancel()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public async Task<string> GetAsync(Uri uri, Dictionary<string, string> additionalHeaders,
            CancellationToken cancellationToken)
        {
            // The linked token fires when either the caller's token or the shared source is
            // cancelled; the using disposes it only after the awaited call finishes.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            return await GetInternal(uri, additionalHeaders, linked.Token, true);
        }

        public async Task<byte[]> GetBytesAsync(Uri uri, Dictionary<string, string> additionalHeaders,
            CancellationToken cancellationToken)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            return await GetBytesInternal(uri, additionalHeaders, linked.Token, true);
        }

        public async Task<string> PostAsync(Uri uri, string postData, Dictionary<string, string> additionalHeaders,
            CancellationToken cancellationToken)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            return await PostInternal(uri, postData, additionalHeaders, linked.Token, true);
        }

        public async Task<string> PostImageAsync(Uri uri, Stream postStream, string fileName,
            Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            return await PostImageInternal(uri, postStream, fileName, additionalHeaders, linked.Token, true);
        }

        /// <summary>
        /// Returns the response body once CheckStatus has returned. It returns null when there is
        /// no client or when the caller, Cancel or Init cancelled.
        /// </summary>
        private async Task<string> GetInternal(Uri uri, Dictionary<string, string> additionalHeaders,
            CancellationToken cancellationToken, bool firstCall)
        {
            string result = null;
            if (_client != null)
            {
                string responseString = string.Empty;
                try
                {
                    if (!string.IsNullOrWhiteSpace(_accessToken))
                    {
                        // Runs before the request is built, so any session or auth cookie it adds
                        // or refreshes is already in the container when the handler sends this
                        // request.
                        await EnsureFIDCookie();
                    }

                    var request = new HttpRequestMessage(HttpMethod.Get, uri);
                    HttpRequestHeaders headers = request.Headers;
                    // Add validates User-Agent. The extra headers go through
                    // TryAddWithoutValidation, and its bool result is ignored, so a header the
                    // request collection refuses, such as a content header, is simply left out.
                    headers.Add("User-Agent", _userAgent);
                    if (additionalHeaders != null)
                    {
                        foreach (var header in additionalHeaders)
                            headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteRequest(request);
                    }

                    var response = await _client.SendAsync(request, cancellationToken);
                    // The body is read before CheckStatus, so the trace and CheckStatus both
                    // receive the text of an error response.
                    responseString = await response.Content.ReadAsStringAsync();

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteResponse(response, responseString);
                    }

                    HttpHelper.CheckStatus(response, responseString);
                    result = responseString;
                }
                catch (OperationCanceledException)
                {
                    // An OperationCanceledException while the caller's token is still live comes
                    // from the HttpClient timeout, not from the caller. The first timeout retries
                    // the whole call once, including the cookie check, with firstCall false; a
                    // second timeout is rethrown. If the caller, Cancel or Init did cancel, the
                    // method returns null instead of throwing.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        if (firstCall == false)
                        {
                            throw;
                        }

                        result = await GetInternal(uri, additionalHeaders, cancellationToken, false);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Works like GetInternal, but it checks the status before reading the body, passes no body
        /// to CheckStatus, and returns raw bytes.
        /// </summary>
        private async Task<byte[]> GetBytesInternal(Uri uri, Dictionary<string, string> additionalHeaders,
            CancellationToken cancellationToken, bool firstCall)
        {
            byte[] result = null;
            if (_client != null)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(_accessToken))
                    {
                        await EnsureFIDCookie();
                    }

                    var request = new HttpRequestMessage(HttpMethod.Get, uri);
                    HttpRequestHeaders headers = request.Headers;
                    headers.Add("User-Agent", _userAgent);
                    if (additionalHeaders != null)
                    {
                        foreach (var header in additionalHeaders)
                            headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteRequest(request);
                    }

                    var response = await _client.SendAsync(request, cancellationToken);
                    HttpHelper.CheckStatus(response);
                    var responseBytes = await response.Content.ReadAsByteArrayAsync();

                    if (DebugFunctions.IsHttpTracing)
                    {
                        // Only the byte count goes to the trace, as text; a 2048-byte image is
                        // logged as "2048".
                        HttpTraceHelper.WriteResponse(response, responseBytes.Length.ToString());
                    }

                    result = responseBytes;
                }
                catch (OperationCanceledException)
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        if (firstCall == false)
                        {
                            throw;
                        }

                        result = await GetBytesInternal(uri, additionalHeaders, cancellationToken, false);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends postData as the request body, with its content type taken from additionalHeaders,
        /// and otherwise follows the same cookie, trace, status and retry steps as GetInternal.
        /// </summary>
        private async Task<string> PostInternal(Uri uri, string postData, Dictionary<string, string> additionalHeaders,
            CancellationToken cancellationToken, bool firstCall)
        {
            string result = null;
            if (_client != null)
            {
                string responseString = string.Empty;
                try
                {
                    if (!string.IsNullOrWhiteSpace(_accessToken))
                    {
                        await EnsureFIDCookie();
                    }

                    var request = new HttpRequestMessage(HttpMethod.Post, uri);
                    HttpRequestHeaders headers = request.Headers;
                    headers.Add("User-Agent", _userAgent);
                    string contentType = string.Empty;
                    if (additionalHeaders != null)
                    {
                        foreach (var header in additionalHeaders)
                        {
                            // Content-Type is a content header, so it is held back here and set on
                            // the body instead. The match ignores case, so "content-type" is
                            // caught as well.
                            if ("Content-Type".Equals(header.Key, StringComparison.OrdinalIgnoreCase))
                            {
                                contentType = header.Value;
                            }
                            else
                            {
                                headers.TryAddWithoutValidation(header.Key, header.Value);
                            }
                        }
                    }

                    // When postData is null or blank, no body is attached, and any Content-Type
                    // the caller gave is dropped.
                    if (!string.IsNullOrWhiteSpace(postData))
                    {
                        if (string.IsNullOrWhiteSpace(contentType))
                        {
                            contentType = "application/json";
                        }

                        var stringContent = new StringContent(postData, Encoding.UTF8);
                        // StringContent sets its own text/plain type with a charset. Removing it
                        // and adding the value unvalidated sends exactly the caller's value, for
                        // example "application/x-www-form-urlencoded", with no charset appended.
                        stringContent.Headers.Remove("Content-Type");
                        stringContent.Headers.TryAddWithoutValidation("Content-Type", contentType);
                        request.Content = stringContent;
                    }

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteRequest(request, postData);
                    }

                    var response = await _client.SendAsync(request, cancellationToken);
                    responseString = await response.Content.ReadAsStringAsync();

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteResponse(response, responseString);
                    }

                    HttpHelper.CheckStatus(response, responseString);
                    result = responseString;
                }
                catch (OperationCanceledException)
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        if (firstCall == false)
                        {
                            throw;
                        }

                        result = await PostInternal(uri, postData, additionalHeaders, cancellationToken, false);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uploads every stream as a multipart part named "File" and reports whole-upload progress
        /// as a percent. It has no retry and does not call CheckStatus: only a 401 throws, and the
        /// body of any other status is returned.
        /// </summary>
        public async Task<string> PostImages(Uri uri, List<Stream> files, List<string> fileNames,
            Dictionary<string, string> additionalHeaders, IUploadProgress progressListener,
            CancellationToken cancellationToken)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            // The parameter is replaced by the linked token, so both SendAsync and the check in
            // the catch block see cancellation from either source.
            cancellationToken = linked.Token;
            string result = null;
            if (_client != null)
            {
                string responseString = string.Empty;
                try
                {
                    if (!string.IsNullOrWhiteSpace(_accessToken))
                    {
                        await EnsureFIDCookie();
                    }

                    var request = new HttpRequestMessage(HttpMethod.Post, uri);
                    HttpRequestHeaders headers = request.Headers;
                    headers.Add("User-Agent", _userAgent);
                    string contentType = string.Empty;
                    if (additionalHeaders != null)
                    {
                        foreach (var header in additionalHeaders)
                        {
                            if ("Content-Type".Equals(header.Key, StringComparison.OrdinalIgnoreCase))
                            {
                                contentType = header.Value;
                            }
                            else
                            {
                                headers.TryAddWithoutValidation(header.Key, header.Value);
                            }
                        }
                    }

                    // Stream.Length is read for each file, so every stream must support seeking.
                    // fileNames must have an entry at each index of files.
                    double grandTotal = 0;
                    var multiContent = new MultipartFormDataContent();
                    Dictionary<int, double> totals = new Dictionary<int, double>();

                    for (int i = 0; i < files.Count; i++)
                    {
                        grandTotal += files[i].Length;

                        // Each progress callback stores its sent value under its count key, and
                        // the percent comes from the sum over all keys. For example, with files of
                        // 1000 and 3000 bytes, grandTotal is 4000; entries of 1000 and 1000 give
                        // 2000 * 100 / 4000 = 50.
                        ProgressableStreamContent fileContent = new ProgressableStreamContent(
                            new StreamContent(files[i]), 1024 * 20,
                            (sent, total, count) =>
                            {
                                var value = new KeyValuePair<int, double>(count, sent);
                                totals[value.Key] = value.Value;
                                double grantedTotal = totals.Sum(t => t.Value);
                                // The cast truncates, so 1999 of 4000 bytes (49.975) is reported
                                // as 49.
                                int progressPct = (int)((double)grantedTotal * 100 / (double)grandTotal);
                                progressListener?.OnProgress(progressPct);
                            })
                        { FileNumber = i };

                        multiContent.Add(fileContent, "File", fileNames[i]);
                    }

                    request.Content = multiContent;

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteRequest(request, "");
                    }

                    var response = await _client.SendAsync(request, cancellationToken);
                    var status = response.StatusCode;
                    // A 401 is turned into CalvetroAuthenticationException before the body is
                    // read, so that response never reaches the trace.
                    if (status == HttpStatusCode.Unauthorized)
                    {
                        throw new CalvetroAuthenticationException();
                    }

                    responseString = await response.Content.ReadAsStringAsync();
                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteResponse(response, responseString);
                    }

                    result = responseString;
                }
                catch (OperationCanceledException)
                {
                    // This upload is never retried. A timeout is rethrown at once, and a
                    // cancellation by the caller, Cancel or Init returns null.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        throw;
                    }

                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends one stream as a multipart part named "file", which is skipped when the stream is
        /// null or empty. Cookies, status check and retry follow GetInternal.
        /// </summary>
        private async Task<string> PostImageInternal(Uri uri, Stream postStream, string fileName,
            Dictionary<string, string> additionalHeaders, CancellationToken cancellationToken, bool firstCall)
        {
            string result = null;
            if (_client != null)
            {
                string responseString = string.Empty;
                try
                {
                    if (!string.IsNullOrWhiteSpace(_accessToken))
                    {
                        await EnsureFIDCookie();
                    }

                    var request = new HttpRequestMessage(HttpMethod.Post, uri);

                    HttpRequestHeaders headers = request.Headers;
                    headers.Add("User-Agent", _userAgent);
                    string contentType = string.Empty;
                    if (additionalHeaders != null)
                    {
                        foreach (var header in additionalHeaders)
                        {
                            if ("Content-Type".Equals(header.Key, StringComparison.OrdinalIgnoreCase))
                            {
                                contentType = header.Value;
                            }
                            else
                            {
                                headers.TryAddWithoutValidation(header.Key, header.Value);
                            }
                        }
                    }

                    if (postStream != null && postStream.Length > 0)
                    {
                        // Rewinding makes the retry, and any caller that has already read the
                        // stream, send it from the first byte; setting Position needs a seekable
                        // stream.
                        postStream.Position = 0;

                        if (string.IsNullOrWhiteSpace(contentType))
                        {
                            // With no Content-Type from the caller, the part is labelled
                            // image/jpeg whatever the stream holds.
                            contentType = "image/jpeg";
                        }

                        // A new GUID string is used as the multipart boundary on every call,
                        // including the retry.
                        Guid boundry = Guid.NewGuid();
                        MultipartFormDataContent multiPart = new MultipartFormDataContent(boundry.ToString());

                        StreamContent fileContent = new StreamContent(postStream);
                        fileContent.Headers.TryAddWithoutValidation("Content-Type", contentType);
                        multiPart.Add(fileContent, "file", fileName);

                        request.Content = multiPart;
                    }

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteRequest(request, "");
                    }

                    var response = await _client.SendAsync(request, cancellationToken);
                    responseString = await response.Content.ReadAsStringAsync();

                    if (DebugFunctions.IsHttpTracing)
                    {
                        HttpTraceHelper.WriteResponse(response, responseString);
                    }

                    HttpHelper.CheckStatus(response, responseString);
                    result = responseString;
                }
                catch (OperationCanceledException)
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        if (firstCall == false)
                        {
                            throw;
                        }

                        result = await PostImageInternal(uri, postStream, fileName, additionalHeaders, cancellationToken,
                            false);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the handler for a new client. It follows redirects, keeps cookies in a new shared
        /// container, uses the stored proxy and sends the given credentials.
        /// </summary>
        private HttpClientHandler GetFilter(NetworkCredential credentials)
        {
            _cookieContainer = new CookieContainer();
            HttpClientHandler httpclienthandler = HttpHandlerFactory.Create();

            httpclienthandler.Credentials = credentials;
            httpclienthandler.AllowAutoRedirect = true;
            httpclienthandler.UseCookies = true;
            httpclienthandler.UseProxy = true;
            httpclienthandler.CookieContainer = _cookieContainer;
            httpclienthandler.Proxy = _proxy;
            if (_allowSelfSignedCertificates)
            {
                // Accepts a certificate when there are no errors or only chain errors.
                // SslPolicyErrors is a flag set, so a name mismatch, alone or together with chain
                // errors, is still rejected.
                httpclienthandler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
                    errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateChainErrors;
            }
            return httpclienthandler;
        }

        /// <summary>
        /// Returns the cookies the container holds for the base URL, after a login request when one
        /// is needed. It returns null when the URL or the access token is empty.
        /// </summary>
        public async Task<CookieCollection> EnsureFIDCookie()
        {
            CookieCollection result = null;

            if (!string.IsNullOrEmpty(_url) && !string.IsNullOrEmpty(_accessToken))
            {
                var uri = BuildUri(_url);
                // With no REST client, restCookies is null and no session cookie is copied.
                var restCookies = (CookieContainer) _restHttpClient?.GetCookieContainer();


                if (restCookies != null)
                {
                    // Copies only the first ASP.NET_SessionId cookie, so this client sends the
                    // same session as the REST client.
                    foreach (Cookie cookie in restCookies.GetCookies(uri))
                    {
                        if (cookie.Name.Equals("ASP.NET_SessionId", StringComparison.OrdinalIgnoreCase))
                        {
                            _cookieContainer.Add(cookie);
                            break;
                        }
                    }
                }

                result = _cookieContainer.GetCookies(uri);

                // Logs in when there are no cookies, when no cookie name contains "auth" in any
                // case, or when the first such cookie has expired. An unexpired first "auth"
                // cookie ends the check with no request.
                if (result.Count > 0)
                {
                    bool found = false;
                    foreach (Cookie cookie in result)
                    {
                        string cookieName = cookie.Name;
                        if (!string.IsNullOrWhiteSpace(cookieName) && cookieName.ToLower().Contains("auth"))
                        {
                            found = true;
                            if (!cookie.Expired)
                            {
                                break;
                            }

                            await DoSynergyFunkyStuff();
                            // Read again after the login, because the handler stores any cookies
                            // from the login response in the same container.
                            result = _cookieContainer.GetCookies(uri);
                            break;
                        }
                    }

                    if (!found)
                    {
                        await DoSynergyFunkyStuff();
                        result = _cookieContainer.GetCookies(uri);
                    }
                }
                else
                {
                    await DoSynergyFunkyStuff();
                    result = _cookieContainer.GetCookies(uri);
                }
            }

            return result;
        }

        /// <summary>
        /// Sends a GET with the access token in the Authorization header, unchanged and with no
        /// scheme added, plus AuthMode OAUTH. The response is discarded, and cookies reach the
        /// container through the handler. No cancellation token is passed, so Cancel does not stop
        /// it. Every exception is swallowed, so the caller goes on and sends its request without
        /// fresh cookies.
        /// </summary>
        private async Task DoSynergyFunkyStuff()
        {
            Uri uri = new Uri(_url + "/docs/SysJwtTokenLogin.aspx", UriKind.RelativeOrAbsolute);
            try
            {
                var loginMessage = new HttpRequestMessage(HttpMethod.Get, uri);
                HttpRequestHeaders headers = loginMessage.Headers;
                headers.TryAddWithoutValidation("User-Agent", _userAgent);
                headers.TryAddWithoutValidation("Accept", "application/json");
                headers.TryAddWithoutValidation("AuthMode", "OAUTH");
                headers.TryAddWithoutValidation("Authorization", _accessToken);

                var loginResult = await _client.SendAsync(loginMessage);
            }
            catch (Exception)
            {
            }
        }

        private Uri BuildUri(string url)
        {
            if (!url.EndsWith("/"))
            {
                url = url + "/";
            }

            return new Uri(url);
        }
    }
}
