/*
 * Loads and caches image bytes in a SQLite store reached through ISqlDataSource, keyed by URL or
 * by employee id. The TryGet methods only read the cache. The LoadImage overloads check the cache,
 * then download the full-size URL through IBaseImageDataSource, store the bytes and call back. The
 * LoadSmallImage overloads instead hand the small-size URL to the shared ImageProcessor queue and
 * don't store the result. ReplaceThumbSize rewrites the size query value for each path, Initialize
 * trims the employee image table, and Clear empties the pending download queue.
 */
using CyveTix.App.Interfaces;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;

namespace CyveTix.App.DataSources
{
    public class CoreImageEngine : ICoreImageEngine
    {
        private readonly IBaseImageDataSource _imageDataSource;
        private readonly ISqlDataSource _sqlDataSource;
        private readonly IReachability _reachability;
        /// <summary>
        /// Each engine builds its own ImageProcessor, but that class keeps its queue and data
        /// source static, so the most recently constructed engine's data source serves every queued
        /// download.
        /// </summary>
        private readonly ImageProcessor _imageProcessor;

        public CoreImageEngine(IBaseImageDataSource imageDataSource, ISqlDataSource sqlDataSource, IReachability reachability)
        {
            _imageDataSource = imageDataSource;
            _sqlDataSource = sqlDataSource;
            _reachability = reachability;
            _imageProcessor = new ImageProcessor(_imageDataSource);
        }

        public virtual async Task Initialize()
        {
            // Enforce image limit on app startup
            await LimitEmployeeImages();
        }

        public virtual void Clear()
        {
            _imageProcessor?.Clear();
        }

        /// <summary>
        /// Reads synchronously, using the URL as key; a blank URL, no connection, no row or a
        /// zero-length array all give null, so a miss and an empty image look the same.
        /// </summary>
        public byte[] TryGetImage(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            var connection = _sqlDataSource.Connection.GetConnection();

            var img = connection?.Find<DBImage>(url);
            if (img != null)
            {
                if (img.Image != null && img.Image.Any())
                {
                    return img.Image;
                }
            }

            return null;
        }

        /// <summary>
        /// Same cache read keyed by employee id; nothing is downloaded, so a miss returns null.
        /// </summary>
        public byte[] TryGetEmployeeImage(int employeeId)
        {
            var connection = _sqlDataSource.Connection.GetConnection();

            var img = connection?.Find<DbEmployeeImage>(employeeId);
            if (img != null)
            {
                if (img.Image != null && img.Image.Any())
                {
                    return img.Image;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the embedded default_employee.png from the assembly that defines
        /// IBaseImageDataSource; if that resource is absent GetManifestResourceStream gives null,
        /// and CreateByteArray turns that into a null result.
        /// </summary>
        public byte[] DefaultEmployeeImage()
        {
            var imageStream = typeof(IBaseImageDataSource).GetTypeInfo().Assembly.GetManifestResourceStream("CyveTix.Assets.DefaultImages.default_employee.png");
            return CreateByteArray(imageStream);
        }

        /// <summary>
        /// Returns at once and does the work on a thread-pool task, so the callback runs on a pool
        /// thread, not the UI thread. identifier is passed through untouched for the caller to
        /// match replies to requests. The callback always gets true and is never called when the
        /// download fails or is empty.
        /// </summary>
        public void LoadImage(string url, int identifier, Action<byte[], int, bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            var uriUrl = _imageDataSource.UriFromUrl(url);

            Task.Run(async () =>
            {
                // The key is the url as given, not the rewritten URI, so a row written by a
                // full-size load also answers later LoadSmallImage calls for the same url.
                var img = await _sqlDataSource.Connection.FindAsync<DBImage>(url);
                if (img != null)
                {
                    if (img.Image != null && img.Image.Any())
                    {
                        imageLoaded.Invoke(img.Image, identifier, true);
                        return;
                    }
                }

                // false picks the large size: an existing Thumbsize becomes 800 or an existing
                // FullSize becomes true.
                uriUrl = ReplaceThumbSize(uriUrl, false);

                try
                {
                    var image = await _imageDataSource.GetImageAsync(uriUrl);

                    if (image != null && image.Any())
                    {
                        var dbImage = new DBImage
                        {
                            ImageUrl = url,
                            Image = image,
                            DownloadedDate = DateTime.Now
                        };

                        // InsertOrReplace overwrites any earlier row for this url, so a new
                        // download also refreshes DownloadedDate.
                        await _sqlDataSource.Connection.InsertOrReplaceAsync(dbImage);

                        imageLoaded.Invoke(image, identifier, true);
                    }
                }
                catch (Exception ex)
                { /*Happends due to empty urls*/ }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// async void, so the caller can't await it and a failing cache lookup is not caught here.
        /// A cache hit reports true; on a miss the small-size URI is queued in ImageProcessor, its
        /// bytes arrive with false, are not cached, and a null or empty result skips the callback.
        /// Requests for the same rewritten URI share one download.
        /// </summary>
        public async void LoadSmallImage(string url, int identifier, Action<byte[], int, bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            var uriUrl = _imageDataSource.UriFromUrl(url);

            var img = await _sqlDataSource.Connection.FindAsync<DBImage>(url);
            if (img != null && img.Image != null && img.Image.Any())
            {
                imageLoaded.Invoke(img.Image, identifier, true);
            }
            else
            {
                // true picks the small size: an existing Thumbsize becomes 100 or an existing
                // FullSize becomes false.
                uriUrl = ReplaceThumbSize(uriUrl, true);

                _imageProcessor.Add(uriUrl, image =>
                {
                    if (image != null && image.Any())
                    {
                        imageLoaded.Invoke(image, identifier, false);
                    }

                });
            }
        }

        /// <summary>
        /// Same flow as the overload above, without an identifier.
        /// </summary>
        public async void LoadSmallImage(string url, Action<byte[], bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            var uriUrl = _imageDataSource.UriFromUrl(url);

            var img = await _sqlDataSource.Connection.FindAsync<DBImage>(url);
            if (img != null && img.Image != null && img.Image.Any())
            {
                imageLoaded.Invoke(img.Image, true);
            }
            else
            {
                uriUrl = ReplaceThumbSize(uriUrl, true);

                _imageProcessor.Add(uriUrl, image =>
                    {
                        if (image != null && image.Any())
                        {
                            imageLoaded.Invoke(image, false);
                        }
                        
                    });
            }
        }
        
        /// <summary>
        /// Passes CancellationToken.None, so this form can't be cancelled.
        /// </summary>
        public void LoadImage(string url, Action<byte[], bool> imageLoaded)
        {
            LoadImage(url, CancellationToken.None, imageLoaded);
        }

        /// <summary>
        /// Skips blank URLs and inline data:image/ URIs, which have nothing to fetch. The token is
        /// checked only after the cache lookup and before the write, and the download itself
        /// ignores it, so a request cancelled mid-download still downloads but neither stores nor
        /// reports; one cancelled after the write is still reported.
        /// </summary>
        public async void LoadImage(string url, CancellationToken cancellationToken, Action<byte[], bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url) || url.StartsWith("data:image/"))
                return;

            var uriUrl = _imageDataSource.UriFromUrl(url);

            var img = await _sqlDataSource.Connection.FindAsync<DBImage>(url);
            if (cancellationToken.IsCancellationRequested)
                return;
            if (img?.Image != null && img.Image.Length > 0)
            {
                imageLoaded.Invoke(img.Image, true);
            }
            else
            {
                uriUrl = ReplaceThumbSize(uriUrl, false);

                try
                {
                    var image = await _imageDataSource.GetImageAsync(uriUrl);

                    if (image != null && image.Any())
                    {
                        var dbImage = new DBImage
                        {
                            ImageUrl = url,
                            Image = image,
                            DownloadedDate = DateTime.Now
                        };

                        if (cancellationToken.IsCancellationRequested)
                            return;

                        await _sqlDataSource.Connection.InsertOrReplaceAsync(dbImage);

                        imageLoaded.Invoke(image, true);
                    }
                }
                catch (Exception e)
                { /*Happends due to empty urls*/ }
            }
        }

        /// <summary>
        /// Changes only a Thumbsize or FullSize value that is present and non-blank, and Thumbsize
        /// wins when both exist; a null URI or one with neither comes back as given. Example:
        /// ?Thumbsize=300&amp;id=5 with small true becomes ?Thumbsize=100&amp;id=5, other
        /// parameters kept.
        /// </summary>
        private static Uri ReplaceThumbSize(Uri original, bool small)
        {
            if (original == null)
                return null;

            var nvc = HttpUtility.ParseQueryString(original.Query);

            if (!string.IsNullOrWhiteSpace(nvc.Get("Thumbsize")))
            {
                nvc.Set("Thumbsize", small ? "100" : "800");

                return new UriBuilder(original)
                {
                    Query = nvc.ToString()
                }.Uri;
            }
            else if (!string.IsNullOrWhiteSpace(nvc.Get("FullSize")))
            {
                nvc.Set("FullSize", small ? "false" : "true");

                return new UriBuilder(original)
                {
                    Query = nvc.ToString()
                }.Uri;
            }

            return original;
        }

        /// <summary>
        /// Fire-and-forget: refreshes one employee's cached image and discards the returned bytes.
        /// </summary>
        private async void UpdateFromSynergy(int employeeId)
        {
            await CheckSynergyForEmployee(employeeId);
        }

        /// <summary>
        /// An empty result or any exception returns the embedded default image without caching it;
        /// a real image is stored keyed by the id as a string and returned even when that store
        /// fails.
        /// </summary>
        private async Task<byte[]> CheckSynergyForEmployee(int employeeId)
        {
            byte[] image;
            try
            {
                image = await _imageDataSource.GetEmployeeImageAsync(employeeId);
                
                //If image is null or empty and getting the image there was not any exception then there is not any image to show
                if (image == null || image.Length == 0)
                {
                    return DefaultEmployeeImage();
                }
            }
            catch (Exception)
            {
                return DefaultEmployeeImage(); // Synergy is down
            }

            var dbImage = new DbEmployeeImage
            {
                EmployeeId = employeeId.ToString(),
                Image = image,
                DownloadedDate = DateTime.Now
            };

            try
            {
                await _sqlDataSource.Connection.InsertOrReplaceAsync(dbImage);
            }
            catch (Exception e)
            { }

            return image;
        }

        /// <summary>
        /// Acts only when the table holds more than 300 rows; ordering newest first, it keeps the
        /// first 200 and deletes up to the next 500. Example: with 450 rows, positions 201 to 450
        /// are deleted, leaving the 200 most recent. Any error is swallowed, so startup continues
        /// without trimming.
        /// </summary>
        private async Task LimitEmployeeImages()
        {
            try
            {
                if (await _sqlDataSource.Connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DbEmployeeImage") > 300)
                {
                    //Delete the oldest 500 records starting from 200 down from the bottom
                    await _sqlDataSource.Connection.ExecuteAsync("DELETE FROM DbEmployeeImage WHERE EmployeeId IN (SELECT EmployeeId FROM DbEmployeeImage ORDER BY DownloadedDate DESC LIMIT 500 OFFSET 200)");
                    
                    //Vacuum it to free the unused space up in the database file
                    await _sqlDataSource.Connection.ExecuteAsync("VACUUM");
                }
            }
            catch (Exception e)
            { 
                // Ignore
            }
        }

        /// <summary>
        /// True only when reachability reports NetworkStatus.Free; every other status gives false.
        /// </summary>
        protected bool HasFreeInternetConnection()
        {
            return _reachability.GetNetworkStatus() == NetworkStatus.Free;
        }

        /// <summary>
        /// Copies from the stream's current position to its end into a new array; a null stream
        /// gives null.
        /// </summary>
        protected static byte[] CreateByteArray(System.IO.Stream input)
        {
            if (input == null) return null;

            using (var memoryStream = new System.IO.MemoryStream())
            {
                input.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
