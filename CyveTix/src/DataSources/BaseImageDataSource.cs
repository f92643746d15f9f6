/*
 * Fetches image bytes through the connection's HTTP client and turns relative image links into
 * absolute URIs under the connection's base Url. GetImageAsync and GetEmployeeImageAsync both go
 * through GetImageOnlineAsync, which sets up authentication for the connection's mode, downloads,
 * and drops markup replies that are not SVG. Errors thrown while the request runs give null
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.DataSources
{
	public class BaseImageDataSource : IBaseImageDataSource
	{
		readonly ISynergyConnection _connection;

		public BaseImageDataSource(ISynergyConnection connection)
		{
			_connection = connection;
		}

		public async Task<byte[]> GetImageAsync(Uri imageUri)
		{
			return await GetImageOnlineAsync(imageUri);
		}

		public Uri UriFromUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return null;

			if (url.StartsWith("data:image/"))
				return null; // Embedded image in data URL

			if (!url.StartsWith("http"))
			{
				if (url.StartsWith("../"))
				{
					// Replace removes every "../" in the string, not only the leading one.
					url = url.Replace("../", string.Empty);
					url = _connection.Url + "/" + url;
				}
				else if (url.StartsWith("/docs/", StringComparison.OrdinalIgnoreCase))
				{
					url = _connection.Url + url;
				}
				else if (url.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
				{
					url = _connection.Url + url;
				}
				else
				{
					if (!url.StartsWith("/"))
					{
						url = "/" + url;
					}

					url = _connection.Url + "/docs" + url;
				}
			}

			return new Uri(url, UriKind.Absolute);
		}

		public async Task<byte[]> GetEmployeeImageAsync(int employeeId)
		{
			// With no base Url, no request is made.
			if (!string.IsNullOrWhiteSpace(_connection.Url))
			{
				var url = _connection.Url + string.Format(@"/docs/SysImage.aspx?Table=humres&Col=Picture&FileCol=PictureFileName&IDCol=res_id&NoCache=1&ID={0}&isThumbnail=0&Thumbsize=500", employeeId);
				return await GetImageOnlineAsync(new Uri(url));
			}

			return null;
		}

		/// <summary>
		/// Unlike GetEmployeeImageAsync, this adds no Thumbsize and does not check Url.
		/// </summary>
		public string GetEmployeeImageUrl(int employeeId)
		{
			return string.Format(@"{0}/docs/SysImage.aspx?Table=humres&Col=Picture&FileCol=PictureFileName&IDCol=res_id&NoCache=1&ID={1}&isThumbnail=0", _connection.Url, employeeId);
		}

		/// <summary>
		/// The FID cookie step runs before the null check, so it happens even for a null URI.
		/// </summary>
		protected async Task<byte[]> GetImageOnlineAsync(Uri imageUri)
		{
			// Try to get the FID authorization cookie BEFORE sending the real request.
			if (_connection.AuthenticationMode == AuthenticationMode.FID)
			{
				await _connection.EnsureFIDCookie();
			}

			if (imageUri == null)
			{
				return null;
			}

			try
			{
				IWebHttpClient client = _connection.WebHttpClient();
				var headers = new Dictionary<string, string>();
				// The bearer token is added only when scheme and host match the base Url, so it
				// goes only to the connection's own server.
				if (_connection.AuthenticationMode == AuthenticationMode.CalvetroOnline
					&& Uri.TryCreate(_connection.Url, UriKind.Absolute, out Uri baseUri)
					&& Uri.Compare(baseUri, imageUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
				{
					await _connection.EnsureAccessToken();
					headers.Add("Authorization", "Bearer " + _connection.AccessToken);
				}

				byte[] data = await client.GetBytesAsync(imageUri, headers, System.Threading.CancellationToken.None);
				var str = Encoding.UTF8.GetString(data);
				// Blank replies or replies under 160 bytes count as no image; a 100-byte PNG
				// returns null.
				if (!string.IsNullOrWhiteSpace(str) && data.Length >= 160)
				{
					var trimmed = str.Trim();
					// Text wrapped in angle brackets, such as an HTML page, is rejected unless it
					// holds svg tags.
					if (trimmed.StartsWith("<") && trimmed.EndsWith(">"))
					{
						if (str.Contains("<svg") && str.Contains("</svg>")) return data; // Valid SVG
						return null;
					}

					return data; // Binary image data
				}
			}
			catch
			{
				// Error downloading image, just return no image
			}

			return null;
		}
	}
}
