/*
 * Moves binary payloads to and from a REST service in numbered chunks keyed by a message ID.
 * Uploads split bytes or text into pieces of at most ChunkSize, base64-encode each piece and post
 * it with a sequence number starting at 0. Downloads request sequence 0, 1, 2 and so on until the
 * service returns no row, then join or decode the pieces. Each request first checks reachability
 * and adds OAuth headers when the connection uses FID mode. Each response goes through
 * HandleResult, which turns service errors into CalvetroConnectionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.DataSources.DataModels;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography;
using CyveTix.Helpers;
using CyveTix.Exceptions;

namespace CyveTix.DataSources
{
	public class BinaryDataSource : IBinaryDataSource
	{
		/// <summary>
		/// Byte limit per chunk for byte uploads. For string uploads it counts UTF-16 characters,
		/// so a string chunk can encode to up to 81920 bytes before base64.
		/// </summary>
		const int ChunkSize = 40960; //40kB

		readonly ISynergyConnection _connection;
		readonly IReachability _reachability;
		readonly ITranslationEngine _translationEngine;

		public BinaryDataSource(ISynergyConnection connection, IReachability reachability, ITranslationEngine translationEngine)
		{
			_connection = connection;
			_reachability = reachability;
			_translationEngine = translationEngine;
		}

		/// <summary>
		/// Reads chunks in sequence order until one comes back null or blank, then returns their
		/// decoded bytes joined. Reading stops at the first missing sequence number, so chunks
		/// after a gap are not read.
		/// </summary>
		public async Task<byte[]> RetrieveBinaryDataFile(Guid messageId, CancellationToken cancellationToken)
		{
			var chunks = new List<byte[]>();

			var sequence = 0;
			string data = null;

			do
			{
				data = await RetrieveBinaryData(messageId, sequence, cancellationToken);
				if (!string.IsNullOrEmpty(data))
				{
					chunks.Add(System.Convert.FromBase64String(data));
				}
				sequence++;
			}
			while (!string.IsNullOrWhiteSpace(data));

			return Combine(chunks);
		}

		/// <summary>
		/// Allocates the total length once and copies each chunk at a running offset. With chunks
		/// of 40960 and 1000 bytes, the second lands at offset 40960 in a 41960-byte array. An
		/// empty list yields an empty array.
		/// </summary>
		byte[] Combine(List<byte[]> byteList)
		{
			byte[] combined = new byte[byteList.Sum(a => a.Length)];
			int offset = 0;

			foreach (byte[] array in byteList) {
				Buffer.BlockCopy(array, 0, combined, offset, array.Length);
				offset += array.Length;
			}
			return combined;
		}

		/// <summary>
		/// Text form of the download loop: each chunk is decoded from base64 as UTF-16 and
		/// appended. The final empty fetch adds nothing because Base64Decode maps null to an empty
		/// string.
		/// </summary>
		public async Task<string> RetrieveBinaryData(Guid messageId, CancellationToken cancellationToken)
		{
			var base64EncodedData = string.Empty;
			var sequence = 0;
			string data = null;

			do
			{
				data = await RetrieveBinaryData(messageId, sequence, cancellationToken);
				base64EncodedData += Base64Decode(data);
				sequence++;
			}
			while (!string.IsNullOrWhiteSpace(data));

			return base64EncodedData;
		}

		public async Task<bool> UploadBinaryData(Guid messageId, string stringData, CancellationTokenSource tokenSource)
		{
			// String uploads take no progress listener.
			return await DoUploadStringData(messageId, stringData, progressListener: null, tokenSource);
		}

		public async Task<bool> UploadBinaryData(Guid messageId, byte[] binaryData, IUploadProgress progressListener, CancellationTokenSource tokenSource)
		{
			return await DoUploadBinaryData(messageId, binaryData, progressListener, tokenSource);
		}

		/// <summary>
		/// Fetches one chunk by MessageID and Sequence. It returns null when no row matches, and
		/// callers treat that null as the end of data; cancellation is passed on to the caller.
		/// </summary>
		async Task<string> RetrieveBinaryData(Guid messageId, int sequence, CancellationToken cancellationToken)
		{
			if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
			{
				throw new CalvetroOfflineException(_translationEngine);
			}

			string base64EncodedData = null;
			// OData-style query that selects the row for this message and sequence.
			string service = _connection.Url + string.Format("/services/calvetro.entity.rest.svc/Binary/?$filter=MessageID eq guid'{0}' and Sequence eq {1}", messageId, sequence);

			var serviceUri = new Uri(service, UriKind.RelativeOrAbsolute);
			try
			{
				var client = _connection.RestHttpClient();

				var headers = new Dictionary<string, string>
				{
					{ "Accept", "application/json" }
				};

				if (_connection.AuthenticationMode == AuthenticationMode.FID)
				{
					await _connection.EnsureAccessToken();
					headers.Add("AccessTokenType", "OAUTH");
					headers.Add("AccessToken", _connection.AccessToken);
				}

				var resultAsString = await client.GetAsync(serviceUri, headers, cancellationToken);

				var result = HandleResult<BinaryData>(resultAsString);
				// Data of the first matching row, or null when the result list is empty; that null
				// ends the callers' loops.
				base64EncodedData = result.d.results.FirstOrDefault()?.Data;
			}
			catch (System.OperationCanceledException)
			{
				throw;
			}

			return base64EncodedData;
		}

		async Task<bool> DoUploadBinaryData(Guid messageId, byte[] binaryData, IUploadProgress progressListener, CancellationTokenSource tokenSource)
		{
			if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
			{
				throw new CalvetroOfflineException(_translationEngine);
			}

			// Ceiling of the length over ChunkSize: 100000 bytes gives 2.44, so 3 chunks of 40960,
			// 40960 and 18080 bytes. An empty array gives 0 chunks, so the loop never runs and the
			// method returns true without posting.
			var chunksDecimal = binaryData.Length * 1.0 / ChunkSize;
			var totalChunks = Convert.ToInt32(Math.Ceiling(chunksDecimal));

			var client = _connection.RestHttpClient();

			int uploadProgress = 0;

			for (int chunkNumber = 0; chunkNumber < totalChunks; chunkNumber++)
			{
				try
				{
					await DoUploadData(chunkNumber, messageId, binaryData, client, tokenSource);
					// Interlocked.Add returns the new count, so with 3 chunks the listener sees
					// about 33.3, 66.7 and 100.
					var progress = Interlocked.Add(ref uploadProgress, 1) / (double)totalChunks * 100;
					progressListener?.OnProgress(progress);
				}
				catch (System.OperationCanceledException)
				{
					// Cancellation cancels the shared source and reports false. Other failures
					// also cancel it but propagate to the caller.
					tokenSource.Cancel();
					return false;
				}
				catch (Exception)
				{
					tokenSource.Cancel();
					throw;
				}
			}

			return true;
		}

		async Task<bool> DoUploadStringData(Guid messageId, string stringData, IUploadProgress progressListener, CancellationTokenSource tokenSource)
		{
			if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
			{
				throw new CalvetroOfflineException(_translationEngine);
			}

			var chunksDecimal = stringData.Length * 1.0 / ChunkSize;
			var totalChunks = Convert.ToInt32(Math.Ceiling(chunksDecimal));

			// Unlike byte uploads, an empty string still posts one chunk. Substring(0, 0) is
			// empty, Base64Encode returns empty, and sequence 0 is sent with empty data.
			if (totalChunks == 0)
				totalChunks = 1;

			var client = _connection.RestHttpClient();

			int uploadProgress = 0;

			for (int chunkNumber = 0; chunkNumber < totalChunks; chunkNumber++)
			{
				try
				{
					var startPosition = chunkNumber * ChunkSize;
					// Every piece takes the full ChunkSize except the last, which takes the
					// remaining characters.
					var bytes = stringData.Length - startPosition > ChunkSize ? ChunkSize : stringData.Length - startPosition;
					var chunk = stringData.Substring(startPosition, bytes);
					var encodedString = Base64Encode(chunk);
					
					await DoUpload(messageId, encodedString, chunkNumber, client, tokenSource.Token);
					
					var progress = Interlocked.Add(ref uploadProgress, 1) / (double)totalChunks * 100;
					progressListener?.OnProgress(progress);
				}
				catch (System.OperationCanceledException)
				{
					tokenSource.Cancel();
					return false;
				}
				catch (Exception)
				{
					tokenSource.Cancel();
					throw;
				}
			}

			return true;
		}

		async Task DoUploadData(int sequenceNumber, Guid messageId, byte[] binaryData, IRestHttpClient client, CancellationTokenSource tokenSource)
		{
			var startPosition = sequenceNumber * ChunkSize;
			var bytes = binaryData.Length - startPosition > ChunkSize ? ChunkSize : binaryData.Length - startPosition;
			var bytesToEncode = new byte[bytes];
			
			Array.Copy(binaryData, startPosition, bytesToEncode, 0, bytes);

			var encodedString = Convert.ToBase64String(bytesToEncode);
			try
			{
				// Checking before and after the post stops the loop in DoUploadBinaryData from
				// moving on to the next chunk once the source is cancelled.
				if (tokenSource.IsCancellationRequested)
				{
					tokenSource.Token.ThrowIfCancellationRequested();
				}

				await DoUpload(messageId, encodedString, sequenceNumber, client, tokenSource.Token);

				if (tokenSource.IsCancellationRequested)
				{
					tokenSource.Token.ThrowIfCancellationRequested();
				}
			}
			catch (Exception)
			{
				// Any failure here, cancellation included, cancels the source before rethrowing.
				tokenSource.Cancel();
				throw;
			}
		}

		async Task DoUpload(Guid messageId, string data, int sequence, IRestHttpClient client, CancellationToken cancellationToken, int retry = 0)
		{
			var currentRetry = retry;
			var service = _connection.Url + "/services/calvetro.entity.rest.svc/Binary";
			var serviceUri = new Uri(service, UriKind.RelativeOrAbsolute);

			// Braces are doubled to escape them for string.Format. Base64 data holds only letters,
			// digits, '+', '/' and '=', so it goes into the JSON string unescaped.
			var postData = string.Format("{{\"MessageID\": \"{0}\", \"DataString\":\"{1}\", \"Sequence\":{2}, \"Encoded\": \"true\" }}", messageId, data, sequence);

			if (cancellationToken.IsCancellationRequested)
			{
				cancellationToken.ThrowIfCancellationRequested();
			}

			try
			{
				var headers = new Dictionary<string, string>
				{
					{ "Accept", "application/json" }
				};

				if(_connection.AuthenticationMode == AuthenticationMode.FID)
				{
					await _connection.EnsureAccessToken();
					headers.Add("AccessTokenType", "OAUTH");
					headers.Add("AccessToken", _connection.AccessToken);
				}

				var resultAsString = await client.PostAsync(serviceUri, postData, headers, cancellationToken);

				if (cancellationToken.IsCancellationRequested)
				{
					cancellationToken.ThrowIfCancellationRequested();
				}

				HandleResult<BinaryData>(resultAsString);
			}
			catch (OperationCanceledException)
			{
				// Cancellation is rethrown without a retry.
				throw;
			}
			catch (Exception)
			{
				// The first call runs with retry 0, a failure retries with 1 and then with 2, and
				// a failure at 2 is rethrown, which gives at most three attempts per chunk.
				if (currentRetry > 1)
				{
					throw;
				}
				else
				{
					await DoUpload(messageId, data, sequence, client, cancellationToken, currentRetry + 1);
				}
			}
		}

		static string Base64Decode(string base64EncodedData)
		{
			if (string.IsNullOrWhiteSpace(base64EncodedData))
			{
				return string.Empty;
			}

			var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
			// Decodes as UTF-16 to match Base64Encode, so text round-trips through upload and
			// download.
			return System.Text.Encoding.Unicode.GetString(base64EncodedBytes, 0, base64EncodedBytes.Length);

		}

		/// <summary>
		/// Turns a service response into ResultWrapper&lt;T&gt;, or throws
		/// CalvetroConnectionException. The message comes from innererror.message first, then
		/// internalexception.message, then error.message.value, with a generic connection error as
		/// the fallback.
		/// </summary>
		private ResultWrapper<T> HandleResult<T>(string result) where T : class
		{
			try
			{
				if (!JsonHelper.IsValidJson(result))
				{
					throw new CalvetroConnectionException(_translationEngine, "36314", "Connection error.");
				}

				var resultWrapper = JsonConvert.DeserializeObject<ResultWrapper<T>>(result);
				if (resultWrapper.error != null)
				{
					if (resultWrapper.error.innererror != null)
					{
						if (!string.IsNullOrWhiteSpace(resultWrapper.error.innererror.message))
						{
							throw new CalvetroConnectionException(resultWrapper.error.innererror.message);
						}
						else if (resultWrapper.error.innererror.internalexception != null && !string.IsNullOrWhiteSpace(resultWrapper.error.innererror.internalexception.message))
						{
							throw new CalvetroConnectionException(resultWrapper.error.innererror.internalexception.message);
						}
					}
					else if (resultWrapper.error.message != null && !string.IsNullOrWhiteSpace(resultWrapper.error.message.value))
					{
						throw new CalvetroConnectionException(resultWrapper.error.message.value);
					}
					// Reached when error is set but none of the checked messages is filled,
					// including when innererror exists with both messages blank.
					throw new CalvetroConnectionException(_translationEngine, "36314", "Connection error.");
				}
				return resultWrapper;
			}
			catch (CalvetroConnectionException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Other exceptions, such as deserialization failures, are wrapped using their own
				// message. The catch above keeps connection exceptions that are already built from
				// being wrapped twice.
				throw new CalvetroConnectionException(ex.Message);
			}
		}

        public static string Base64Encode(string plainText)
        {
            // Null or whitespace-only text yields an empty string instead of its encoding.
            if (string.IsNullOrWhiteSpace(plainText))
            {
                return string.Empty;
            }

            return System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(plainText));
        }
    }
}
