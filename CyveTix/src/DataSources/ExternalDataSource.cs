using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#pragma warning disable CS0618 // the interface is marked obsolete for new callers only
namespace CyveTix.DataSources
{
    /// <summary>
    /// The server's plain-JSON routes (chat, social, files): a reply is the object, list or value
    /// itself, with no OData envelope. Uploads go out as multipart forms and come back as ids.
    /// </summary>
    public class ExternalDataSource : IExternalDataSource
    {
        private readonly ISynergyConnection _connection;
        private readonly ITranslationEngine _translationEngine;
        private readonly IReachability _reachability;

        public ExternalDataSource(ISynergyConnection connection, ITranslationEngine translationEngine, IReachability reachability)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _translationEngine = translationEngine;
            _reachability = reachability;
        }

        public async Task<T> GetEntityAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class
        {
            var client = Prepare();
            var headers = await TokenHeaders();
            return Read<T>(await Call(() => client.GetAsync(BuildUri(endpoint), headers, cancellationToken)));
        }

        /// <summary>
        /// T is the list type itself, as the route answers with a bare array.
        /// </summary>
        public Task<T> GetListAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class
        {
            return GetEntityAsync<T>(endpoint, cancellationToken);
        }

        public async Task<T> PostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class
        {
            return Read<T>(await PostDataAsync(endpoint, postData, cancellationToken));
        }

        public async Task PostAsync(string endPoint, string postData, CancellationToken cancellationToken)
        {
            Read<object>(await PostDataAsync(endPoint, postData, cancellationToken));
        }

        public Task<Guid> PostImageDataAsync(string endPoint, string fileName, byte[] fileData, CancellationToken cancellationToken)
        {
            return PostImageDataAsync(endPoint, fileName, new MemoryStream(fileData), cancellationToken);
        }

        /// <summary>
        /// One part named "file"; the route answers with the new attachment's id.
        /// </summary>
        public async Task<Guid> PostImageDataAsync(string endPoint, string fileName, Stream stream, CancellationToken cancellationToken)
        {
            // The caller goes on with its stream while the upload runs (the chat rewinds it), so the
            // upload sends a copy taken before it starts.
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            var client = Prepare();
            var headers = await TokenHeaders();
            var reply = await Call(() => client.PostImageAsync(BuildUri(endPoint), copy, fileName, headers, cancellationToken));
            return ReadValue<Guid>(reply);
        }

        /// <summary>
        /// One part named "File" per file; the route answers with their ids in the same order.
        /// </summary>
        public async Task<List<Guid>> PostEntityImageDataAsync(string endPoint, List<string> fileNames, List<Stream> files, IUploadProgress progressListener, CancellationToken cancellationToken)
        {
            var reply = await PostFilesAsync(endPoint, fileNames, files, progressListener, cancellationToken);
            return Read<List<Guid>>(reply);
        }

        /// <summary>
        /// True when the route reports that it took the file.
        /// </summary>
        public async Task<bool> PostSingleImageDataAsync(string endPoint, string fileName, Stream file, IUploadProgress progressListener, CancellationToken cancellationToken)
        {
            var reply = await PostFilesAsync(endPoint, new List<string> { fileName }, new List<Stream> { file }, progressListener, cancellationToken);
            return ReadValue<bool>(reply);
        }

        /// <summary>
        /// Files come through the web client, which signs in to the pages with the session cookie.
        /// </summary>
        public async Task<byte[]> GetFileAsync(string endpoint, CancellationToken cancellationToken)
        {
            Prepare();
            if (_connection.AuthenticationMode == AuthenticationMode.FID)
                await _connection.EnsureFIDCookie();
            return await Call(() => _connection.WebHttpClient().GetBytesAsync(BuildUri(endpoint), new Dictionary<string, string>(), cancellationToken));
        }

        private async Task<string> PostDataAsync(string endpoint, string postData, CancellationToken cancellationToken)
        {
            var client = Prepare();
            var headers = await TokenHeaders();
            headers.Add("Content-Type", "application/json");
            return await Call(() => client.PostAsync(BuildUri(endpoint), postData, headers, cancellationToken));
        }

        private async Task<string> PostFilesAsync(string endPoint, List<string> fileNames, List<Stream> files, IUploadProgress progressListener, CancellationToken cancellationToken)
        {
            Prepare();
            if (_connection.AuthenticationMode == AuthenticationMode.FID)
                await _connection.EnsureFIDCookie();
            return await Call(() => _connection.WebHttpClient().PostImages(BuildUri(endPoint), files, fileNames, new Dictionary<string, string>(), progressListener, cancellationToken));
        }

        private IRestHttpClient Prepare()
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                throw new CalvetroOfflineException(_translationEngine);
            return _connection.RestHttpClient();
        }

        /// <summary>
        /// The headers that carry the session's token, as the OData data source sends them.
        /// </summary>
        private async Task<Dictionary<string, string>> TokenHeaders()
        {
            var headers = new Dictionary<string, string> { { "Accept", "application/json" } };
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
            return headers;
        }

        private Uri BuildUri(string endpoint)
        {
            if (!endpoint.StartsWith("/"))
                endpoint = "/" + endpoint;
            return new Uri(_connection.Url + endpoint, UriKind.RelativeOrAbsolute);
        }

        private async Task<TResult> Call<TResult>(Func<Task<TResult>> request)
        {
            try
            {
                return await request();
            }
            catch (CalvetroAuthenticationException)
            {
                throw new CalvetroAuthenticationException(_translationEngine, "50403", "Logging in has failed. Please check your username and password");
            }
        }

        /// <summary>
        /// An empty reply gives null. A server error object raises its message; text that is no JSON
        /// raises the generic connection error.
        /// </summary>
        private T Read<T>(string reply)
        {
            if (string.IsNullOrWhiteSpace(reply))
                return default(T);

            JToken token;
            try
            {
                token = JsonConvert.DeserializeObject<JToken>(reply, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonReaderException)
            {
                throw new CalvetroConnectionException(_translationEngine, "36314", "Connection error.");
            }

            if (token is JObject replyObject && replyObject["error"] is JObject error)
            {
                var message = (string)error.SelectToken("innererror.internalexception.message")
                              ?? (string)error.SelectToken("innererror.message")
                              ?? (string)error.SelectToken("message.value");
                if (!string.IsNullOrWhiteSpace(message))
                    throw new CalvetroConnectionException(message);
                throw new CalvetroConnectionException(_translationEngine, "36314", "Connection error.");
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(reply);
            }
            catch (Exception e)
            {
                throw new CalvetroConnectionException(e.Message);
            }
        }

        private T ReadValue<T>(string reply) where T : struct
        {
            return Read<T?>(reply) ?? default(T);
        }
    }
}
