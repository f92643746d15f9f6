/*
 * Fetches images from the server whose base address comes from the shared connection. The three
 * entity methods each build a SysImage.aspx query for their own table and id. Every fetch then
 * goes through GetImageOnlineAsync, which ensures the FID cookie when that authentication mode is
 * on, downloads the bytes and drops responses that look like non-SVG markup. UriFromUrl resolves
 * relative image paths against the same base address. An empty base URL or a failed download
 * yields null.
 */
using System;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.DataSources
{
    public class SynergyImageDataSource : ISynergyImageDataSource
    {
        private readonly ISynergyConnection _connection;

        public SynergyImageDataSource(ISynergyConnection connection)
        {
            _connection = connection;
        }

        public async Task<byte[]> GetEmployeeImageAsync(int employeeId)
        {
            // Without a base URL the string would be relative, and new Uri would throw on it, so
            // null is returned instead.
            if (!string.IsNullOrWhiteSpace(_connection.Url))
            {
                // The id is inserted with string.Format; for example, employeeId 42 ends the query
                // with ID=42&isThumbnail=0&Thumbsize=500.
                var imageUrl = _connection.Url + string.Format("/docs/SysImage.aspx?Table=humres&Col=Picture&FileCol=PictureFileName&IDCol=res_id&NoCache=1&ID={0}&isThumbnail=0&Thumbsize=500", employeeId);
                return await GetImageOnlineAsync(new Uri(imageUrl));
            }

            return null;
        }

        public async Task<byte[]> GetContactImageAsync(Guid contactId)
        {
            if (!string.IsNullOrWhiteSpace(_connection.Url))
            {
                // The Guid is written in its default hyphenated form.
                var imageUrl = _connection.Url + string.Format("/docs/SysImage.aspx?Table=cicntp&IDCol=cnt_id&FileCol=PictureFileName&Col=picture&NoCache=1&ID={0}", contactId);
                return await GetImageOnlineAsync(new Uri(imageUrl));
            }

            return null;
        }

        public async Task<byte[]> GetAccountImageAsync(Guid accountId)
        {
            if (!string.IsNullOrWhiteSpace(_connection.Url))
            {
                var imageUrl = _connection.Url + string.Format("/docs/SysImage.aspx?Table=cicmpy&IDCol=cmp_wwn&FileCol=LogoFileName&Col=Logo&NoCache=1&ID={0}", accountId);
                return await GetImageOnlineAsync(new Uri(imageUrl));
            }

            return null;
        }

        /// <summary>
        /// Passes the URI through unchanged, so a null URI returns null after the FID step.
        /// </summary>
        public async Task<byte[]> GetImageAsync(Uri imageUri)
        {
            return await GetImageOnlineAsync(imageUri);
        }

        /// <summary>
        /// Resolves a URL against the connection's base address, which the examples below call
        /// {base}.
        /// </summary>
        public Uri UriFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            //already a full url
            if (url.StartsWith("http"))
            {
                return new Uri(url, UriKind.Absolute);
            }

            // Inline data URIs carry the image themselves, so there is nothing to download.
            if (url.StartsWith("data:image/"))
            {
                return null;
            }

            if (url.StartsWith("../"))
            {
                // Replace removes every "../", not only the leading one, and the rest is joined to
                // the base with a slash; for example, "../a/b.png" becomes "{base}/a/b.png".
                url = url.Replace("../", string.Empty);
                url = string.Format("{0}/{1}", _connection.Url, url);
            }
            else if (url.StartsWith("/docs/", StringComparison.OrdinalIgnoreCase))
            {
                // Paths under /docs/ and /api/ already begin with a slash, so they are appended
                // directly to the base.
                url = string.Format("{0}{1}", _connection.Url, url);
            }
            else if (url.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
            {
                url = string.Format("{0}{1}", _connection.Url, url);
            }
            else
            {
                // Any other path is taken as relative to the docs folder; for example, "img.png"
                // gains a leading slash and becomes "{base}/docs/img.png".
                if (!url.StartsWith("/"))
                {
                    url = string.Format("/{0}", url);
                }
                url = string.Format("{0}/docs{1}", _connection.Url, url);
            }

            return new Uri(url, UriKind.Absolute);
        }

        private async Task<byte[]> GetImageOnlineAsync( Uri imageUri)
        {
            // This runs before the null check, so the cookie is ensured even when imageUri is
            // null.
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
                var webClient = _connection.WebHttpClient();

                // No extra request headers are added.
                var headers = new System.Collections.Generic.Dictionary<string, string>();
                var result = await webClient.GetBytesAsync(imageUri, headers, System.Threading.CancellationToken.None);

                // The bytes are decoded only to inspect them; the original array is what gets
                // returned.
                var content = System.Text.Encoding.UTF8.GetString(result);
                if (!string.IsNullOrWhiteSpace(content))
                {
                    var cleanedContent = content.Trim();
                    // Binary image data rarely decodes to text wrapped in < and >, so anything
                    // else is returned as an image.
                    if (!cleanedContent.StartsWith("<") || !cleanedContent.EndsWith(">"))
                    {
                        return result;
                    }

                    // SVG's can have <! in the header.
                    if (content.Contains("<svg") && content.Contains("</svg>"))
                    {
                        return result;
                    }
                }
            }
            catch
            {
                // ignored
            }
            // Reached for empty or whitespace responses, for non-SVG markup and for any exception
            // during the download, so callers see null in every such case.
            return null;
        }
    }
}
