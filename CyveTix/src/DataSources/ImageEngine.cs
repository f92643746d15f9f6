/*
 * Keeps downloaded images in three local SQLite tables and fetches them from the image data source
 * on a cache miss, writing successful downloads back. Social images are keyed by URL, employee
 * images by numeric id and account or contact images by Guid string. Initialize must run first: it
 * creates the tables, then trims each one once it holds more than 300 rows. Some loaders await the
 * download directly, while others go through ImageProcessor, whose static queue and single
 * background worker share one download among all requests for the same Uri. Callbacks get the
 * bytes and a flag that is true for cache hits and full-size downloads and false for thumbnail
 * downloads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using SQLite;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using System.IO;
using System.Reflection;
using CyveTix.Helpers;

namespace CyveTix.DataSources
{
    public class ImageEngine : IImageEngine
    {
        private readonly ISynergyImageDataSource _synergyImageDataSource;
        private readonly ISqlDataSource _sqlDataSource;
        private readonly IReachability _reachability;

        /// <summary>
        /// Built on the same data source, but its queue, callback map and worker are static, so
        /// every ImageEngine instance feeds the same queue.
        /// </summary>
        private readonly ImageProcessor _imageProcessor;

        public ImageEngine(ISynergyImageDataSource synergyImageDataSource, ISqlDataSource sqlDataSource, IReachability reachability)
        {
            _synergyImageDataSource = synergyImageDataSource;
            _sqlDataSource = sqlDataSource;
            _reachability = reachability;
            _imageProcessor = new ImageProcessor(_synergyImageDataSource);
        }

        /// <summary>
        /// The tables have to exist before the COUNT queries run. LimitAccountImages has no
        /// try/catch, so an exception there ends Initialize before LimitSocialImages runs.
        /// </summary>
        public async Task Initialize()
        {
            await EnsureImageTables();
            
            await LimitEmployeeImages();
            await LimitAccountImages();
            await LimitSocialImages();
        }

        /// <summary>
        /// Drops and recreates all three tables, so every cached image is lost, then discards
        /// queued downloads. Because the method is async void, callers get control back at the
        /// first await and cannot wait for it to finish.
        /// </summary>
        public async void Clear()
        {
            await _sqlDataSource.Connection.DropTableAsync<DbSocialImage>();
            await _sqlDataSource.Connection.DropTableAsync<DbAccountImage>();
            await _sqlDataSource.Connection.DropTableAsync<DbEmployeeImage>();

            await EnsureImageTables();
            
            _imageProcessor?.Clear();
        }

        /// <summary>
        /// Synchronous cache-only lookup on the blocking connection behind the async one. It never
        /// downloads, and it returns null when the connection is null, no row matches or the stored
        /// blob is empty.
        /// </summary>
        public byte[] TryGetEmployeeImage(int employeeId)
        {
            var dbEmployeeImage = ((SQLiteConnection) _sqlDataSource.Connection.GetConnection())?.Find<DbEmployeeImage>(employeeId);
            if (dbEmployeeImage?.Image != null && dbEmployeeImage.Image.Any())
            {
                return dbEmployeeImage.Image;
            }

            return null;
        }

        /// <summary>
        /// Same cache-only lookup keyed by URL; a blank URL returns null without touching the
        /// database.
        /// </summary>
        public byte[] TryGetImage(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) { return null; }
            
            var dbImage = ((SQLiteConnection) _sqlDataSource.Connection.GetConnection())?.Find<DbSocialImage>(url);
            if (dbImage?.Image != null && dbImage.Image.Any())
            {
                return dbImage.Image;
            }

            return null;
        }

        /// <summary>
        /// A cached image is returned at once. If it is more than a day old (downloaded at 09:00,
        /// read at 09:01 the next day gives CompareTo &gt; 0) and the device is on Wifi, a refresh
        /// is started without being awaited, so this call still returns the old bytes and the new
        /// ones show up on a later load.
        /// </summary>
        public async Task<byte[]> LoadEmployeeImageAsync(int employeeId)
        {
            var dbEmployeeImage = await _sqlDataSource.Connection.FindAsync<DbEmployeeImage>(employeeId);
            if (dbEmployeeImage?.Image != null && dbEmployeeImage.Image.Length != 0)
            {
                if ((DateTime.Now).CompareTo(dbEmployeeImage.DownloadedDate.AddDays(1)) > 0 && HasFreeInternetConnection())
                {
                    UpdateFromSynergy(employeeId);
                }

                return dbEmployeeImage.Image;
            }

            return await CheckSynergyForEmployee(employeeId);
        }

        /// <summary>
        /// Contacts and accounts share the DbAccountImage table and key space, and a failed fetch
        /// returns the default account image, not DefaultContactImage.
        /// </summary>
        public async Task<byte[]> LoadContactImageAsync(Guid contactId)
        {
            // The default Guid format matches accountId.ToString() used when the row is stored, so
            // later lookups hit the same key.
            var accountIdString = $"{contactId}";
        
            var dbAccountImage = await _sqlDataSource.Connection.FindAsync<DbAccountImage>(accountIdString);
            if (dbAccountImage?.Image != null && dbAccountImage.Image.Length != 0)
            {
                return dbAccountImage.Image;
            }

            return await CheckSynergyForAccountOrContact(contactId);
        }

        public async Task<byte[]> LoadAccountImageAsync(Guid accountId)
        {
            var accountIdString = $"{accountId}";
            
            var dbAccountImage = await _sqlDataSource.Connection.FindAsync<DbAccountImage>(accountIdString);
            if (dbAccountImage?.Image != null && dbAccountImage.Image.Any())
            {
                return dbAccountImage.Image;
            }

            return await CheckSynergyForAccountOrContact(accountId);
        }

        /// <summary>
        /// Uses CancellationToken.None, so the request cannot be cancelled.
        /// </summary>
        public void LoadImage(string url, Action<byte[], bool> imageLoaded)
        {
            LoadImage(url, CancellationToken.None, imageLoaded);
        }
        
        /// <summary>
        /// Blank URLs and inline data: URIs return without calling back. The token is checked after
        /// the cache read and before the insert, so a cancelled request neither stores nor calls
        /// back, but the download itself still runs because the token is not passed to
        /// GetImageAsync. Failures and empty downloads are swallowed and produce no callback.
        /// </summary>
        public async void LoadImage(string url, System.Threading.CancellationToken cancellationToken, Action<byte[], bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url) || url.StartsWith("data:image/")) { return; }

            var uri = _synergyImageDataSource.UriFromUrl(url);
            var dbImage = await _sqlDataSource.Connection.FindAsync<DbSocialImage>(url);
            if (cancellationToken.IsCancellationRequested) { return; }
            if (dbImage?.Image != null && dbImage.Image.Length != 0)
            {
                imageLoaded(dbImage.Image, true);
            }
            else
            {
                // Rewrites the size parameter to the full-size form before downloading; the cache
                // key stays the caller's original URL.
                uri = ReplaceThumbSize(uri, false);
                try
                {
                    var imageBytes = await _synergyImageDataSource.GetImageAsync(uri);
                    if (imageBytes != null && imageBytes.Any())
                    {
                        var dbSocialImage = new DbSocialImage
                        {
                            ImageUrl = url,
                            Image = imageBytes,
                            DownloadedDate = DateTime.Now
                        };

                        if (cancellationToken.IsCancellationRequested) { return; }

                        // The row is written before the callback, so a later request for this URL
                        // is served from the cache.
                        await _sqlDataSource.Connection.InsertOrReplaceAsync(dbSocialImage);

                        imageLoaded(imageBytes, true);
                    }
                }
                catch (Exception e) { }
            }
        }
        
        /// <summary>
        /// Same cache-then-download flow as LoadImage, but the download goes through the shared
        /// ImageProcessor queue, so concurrent requests for the same full-size Uri share one fetch.
        /// The worker delivers null on failure, which the lambda filters out.
        /// </summary>
        public async void LoadImageOld(string url, Action<byte[], bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url) || url.StartsWith("data:image/")) { return; }

            var uri = _synergyImageDataSource.UriFromUrl(url);
            var dbImage = await _sqlDataSource.Connection.FindAsync<DbSocialImage>(url);
            if (dbImage?.Image != null && dbImage.Image.Length != 0)
            {
                imageLoaded(dbImage.Image, true);
            }
            else
            {
                uri = ReplaceThumbSize(uri, false);
                _imageProcessor.Add(uri, largeImage =>
                {
                    if (largeImage != null && largeImage.Any())
                    {
                        imageLoaded.Invoke(largeImage, true);

                        try
                        {
                            var dbSocialImage = new DbSocialImage
                            {
                                ImageUrl = url,
                                Image = largeImage,
                                DownloadedDate = DateTime.Now
                            };
                            
                            // The insert is started without being awaited, so the cache write can
                            // finish after the callback has already run.
                            _sqlDataSource.Connection.InsertOrReplaceAsync(dbSocialImage);
                        }
                        catch (Exception) { }
                    }
                });
            }
        }

        /// <summary>
        /// The cache is checked under the original URL, so a full-size image stored by the large
        /// loaders is returned here with flag true. On a miss, the thumbnail is queued and
        /// delivered with flag false and is not written to the cache, so each later miss downloads
        /// it again. Unlike the large loaders, data: URIs are not filtered out.
        /// </summary>
        public async void LoadSmallImage(string url, Action<byte[], bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url)) { return; }

            var uri = _synergyImageDataSource.UriFromUrl(url);
            var dbImage = await _sqlDataSource.Connection.FindAsync<DbSocialImage>(url);
            if (dbImage?.Image != null && dbImage.Image.Any())
            {
                imageLoaded(dbImage.Image, true);
            }
            else
            {
                uri = ReplaceThumbSize(uri, true);
                _imageProcessor.Add(uri, image =>
                {
                    if (image != null && image.Any())
                    {
                        imageLoaded(image, false);
                    }
                });
            }
        }

        /// <summary>
        /// Same as the other LoadSmallImage, but identifier is handed back unchanged so the caller
        /// can tell which request a callback answers.
        /// </summary>
        public async void LoadSmallImage(string url, int identifier, Action<byte[], int, bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url)) { return; }

            var uri = _synergyImageDataSource.UriFromUrl(url);
            var dbImage = await _sqlDataSource.Connection.FindAsync<DbSocialImage>(url);
            if (dbImage?.Image != null && dbImage.Image.Any())
            {
                imageLoaded(dbImage.Image, identifier, true);
            }
            else
            {
                uri = ReplaceThumbSize(uri, true);
                _imageProcessor.Add(uri, image =>
                {
                    if (image != null && image.Any())
                    {
                        imageLoaded(image, identifier, false);
                    }
                });
            }
        }

        /// <summary>
        /// Returns at once and does the whole lookup and download in a Task.Run on the thread pool,
        /// so imageLoaded runs on a pool thread. Failures and empty downloads produce no callback.
        /// </summary>
        public void LoadImage(string url, int identifier, System.Action<byte[], int, bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url)) { return; }

            var uri = _synergyImageDataSource.UriFromUrl(url);

            Task.Run(async () =>
            {
                var dbImage = await _sqlDataSource.Connection.FindAsync<DbSocialImage>(url);
                if (dbImage?.Image != null && dbImage.Image.Any())
                {
                    imageLoaded(dbImage.Image, identifier, true);
                }
                else
                {
                    // Reassigns the uri captured from the enclosing method, which the lambda
                    // closes over.
                    uri = ReplaceThumbSize(uri, false);

                    try
                    {
                        var imageBytes = await _synergyImageDataSource.GetImageAsync(uri);
                        if (imageBytes != null && imageBytes.Any())
                        {
                            var dbImageToInsert = new DbSocialImage
                            {
                                ImageUrl = url,
                                Image = imageBytes,
                                DownloadedDate = DateTime.Now
                            };

                            await _sqlDataSource.Connection.InsertOrReplaceAsync(dbImageToInsert);

                            imageLoaded(imageBytes, identifier, true);
                        }
                    }
                    catch (Exception e) { }
                }
            }).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Queue-based variant of the identifier overload. It calls back before starting an
        /// unawaited cache insert, and it drops null or empty results without calling back.
        /// </summary>
        public async void LoadImageOld(string url, int identifier, Action<byte[], int, bool> imageLoaded)
        {
            if (string.IsNullOrWhiteSpace(url)) { return; }

            var uri = _synergyImageDataSource.UriFromUrl(url);
            var dbImage = await _sqlDataSource.Connection.FindAsync<DbSocialImage>(url);
            if (dbImage?.Image != null && dbImage.Image.Any())
            {
                imageLoaded(dbImage.Image, identifier, true);
            }
            else
            {
                uri = ReplaceThumbSize(uri, false);
                _imageProcessor.Add(uri, largeImage =>
                {
                    if (largeImage != null && largeImage.Any())
                    {
                        imageLoaded(largeImage, identifier, true);

                        try
                        {
                            var dbImageToInsert = new DbSocialImage
                            {
                                ImageUrl = url,
                                Image = largeImage,
                                DownloadedDate = DateTime.Now
                            };

                            _sqlDataSource.Connection.InsertOrReplaceAsync(dbImageToInsert);
                        }
                        catch (Exception) { }
                    }
                });
            }
        }

        /// <summary>
        /// Reads the embedded resource again on every call. If the resource name is not found, the
        /// stream is null and CreateByteArray returns null.
        /// </summary>
        public byte[] DefaultEmployeeImage()
        {
            return CreateByteArray(typeof (ImageEngine).GetTypeInfo().Assembly.GetManifestResourceStream("CyveTix.Assets.DefaultImages.default_employee.png"));
        }

        public byte[] DefaultPhotoImage()
        {
            return CreateByteArray(typeof (ImageEngine).GetTypeInfo().Assembly.GetManifestResourceStream("CyveTix.Assets.DefaultImages.default_photo.png"));
        }

        public byte[] DefaultAccountImage()
        {
            return CreateByteArray(typeof (ImageEngine).GetTypeInfo().Assembly.GetManifestResourceStream("CyveTix.Assets.DefaultImages.default_account.png"));
        }

        public byte[] DefaultContactImage()
        {
            return CreateByteArray(typeof (ImageEngine).GetTypeInfo().Assembly.GetManifestResourceStream("CyveTix.Assets.DefaultImages.default_contact.png"));
        }
        
        /// <summary>
        /// Picks the image size through the query string. A non-empty Thumbsize is set to "100" for
        /// small or "800" otherwise; if there is none, a non-empty FullSize is set to "false" or
        /// "true". Only the first of these that is present is rewritten, and a URI with neither
        /// comes back unchanged. Example: ?id=7&amp;Thumbsize=50 with small=false becomes
        /// ?id=7&amp;Thumbsize=800.
        /// </summary>
        private static Uri ReplaceThumbSize(Uri original, bool small)
        {
            if (original == null){ return null;}
            
            // Other parameters survive because the whole collection is serialised back with
            // col.ToString().
            NameValueCollection col = HttpUtility.ParseQueryString(original.Query);
            if (!string.IsNullOrWhiteSpace(col.Get("Thumbsize")))
            {
                col.Set("Thumbsize", small ? "100" : "800");
                UriBuilder uriBuilder = new UriBuilder(original)
                {
                    Query = col.ToString()
                };
                return uriBuilder.Uri;
            }
            else if (!string.IsNullOrWhiteSpace(col.Get("FullSize")))
            {
                col.Set("FullSize", small ? "false" : "true");
                UriBuilder uriBuilder = new UriBuilder(original)
                {
                    Query = col.ToString()
                };
                return uriBuilder.Uri;
            }

            return original;
        }

        /// <summary>
        /// async void lets LoadEmployeeImageAsync start a refresh without awaiting it, and the
        /// returned bytes are discarded. If the fetch fails, CheckSynergyForEmployee writes
        /// nothing, so the stale cached row stays in place.
        /// </summary>
        private async void UpdateFromSynergy(int employeeId)
        {
            await CheckSynergyForEmployee(employeeId);
        }

        /// <summary>
        /// Null, empty or throwing fetches return the default account image, which is not cached,
        /// so the next load tries the server again. A successful fetch is stored with the current
        /// time, and if the insert fails the fetched bytes are still returned.
        /// </summary>
        private async Task<byte[]> CheckSynergyForAccountOrContact(Guid accountId)
        {
            byte[] accountImage;

            try
            {
                accountImage = await _synergyImageDataSource.GetAccountImageAsync(accountId);
                if (accountImage == null || accountImage.Length == 0)
                {
                    return DefaultAccountImage();
                }
            }
            catch (Exception e)
            {
                return DefaultAccountImage();
            }

            // AccountId uses the same Guid string form as the lookups in LoadContactImageAsync and
            // LoadAccountImageAsync.
            var newImage = new DbAccountImage
            {
                AccountId = accountId.ToString(),
                Image = accountImage,
                DownloadedDate = DateTime.Now
            };

            try
            {
                await _sqlDataSource.Connection.InsertOrReplaceAsync(newImage);
            }
            catch (Exception e) { }

            return accountImage;
        }

        /// <summary>
        /// Works the same way for employees: failures return the uncached default image, and
        /// successes are stored and returned even if the insert throws.
        /// </summary>
        private async Task<byte[]> CheckSynergyForEmployee(int employeeId)
        {
            byte[] employeeImage;

            try
            {
                employeeImage = await _synergyImageDataSource.GetEmployeeImageAsync(employeeId);
                if (employeeImage == null || employeeImage.Length == 0)
                {
                    return DefaultEmployeeImage();
                }
            }
            catch (Exception e)
            {
                return DefaultEmployeeImage();
            }

            var newImage = new DbEmployeeImage
            {
                EmployeeId = employeeId.ToString(),
                Image = employeeImage,
                DownloadedDate = DateTime.Now
            };

            try
            {
                await _sqlDataSource.Connection.InsertOrReplaceAsync(newImage);
            }
            catch (Exception e) { }

            return employeeImage;
        }

        /// <summary>
        /// Once there are more than 300 rows, the rows ranked 201st to 700th by DownloadedDate,
        /// newest first, are deleted. With 350 rows, the 150 oldest go and the newest 200 stay. One
        /// run removes at most 500 rows.
        /// </summary>
        private async Task LimitEmployeeImages()
        {
            try
            {
                var count = await _sqlDataSource.Connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DbEmployeeImage");
                if (count > 300)
                {
                    await _sqlDataSource.Connection.ExecuteAsync("DELETE FROM DbEmployeeImage WHERE EmployeeId IN (SELECT EmployeeId FROM DbEmployeeImage ORDER BY DownloadedDate DESC LIMIT 500 OFFSET 200)");
                    // VACUUM rebuilds the whole database file to give back the space freed by the
                    // delete, not just this table's share.
                    await _sqlDataSource.Connection.ExecuteAsync("VACUUM");
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Same trimming rule applied to social images, keyed by ImageUrl.
        /// </summary>
        private async Task LimitSocialImages()
        {
            try
            {
                var count = await _sqlDataSource.Connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DbSocialImage");
                if (count > 300)
                {
                    await _sqlDataSource.Connection.ExecuteAsync("DELETE FROM DbSocialImage WHERE ImageUrl IN (SELECT ImageUrl FROM DbSocialImage ORDER BY DownloadedDate DESC LIMIT 500 OFFSET 200)");
                    await _sqlDataSource.Connection.ExecuteAsync("VACUUM");
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Same trimming rule for account images, but any exception propagates to Initialize.
        /// </summary>
        private async Task LimitAccountImages()
        {
            var count = await _sqlDataSource.Connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DbAccountImage");
            if (count > 300)
            {
                await _sqlDataSource.Connection.ExecuteAsync("DELETE FROM DbAccountImage WHERE AccountId IN (SELECT AccountId FROM DbAccountImage ORDER BY DownloadedDate DESC LIMIT 500 OFFSET 200)");
                await _sqlDataSource.Connection.ExecuteAsync("VACUUM");
            }
        }

        /// <summary>
        /// Runs at start-up and again after Clear drops the tables, so lookups and inserts always
        /// find the tables.
        /// </summary>
        private async Task EnsureImageTables()
        {
            await _sqlDataSource.EnsureTable<DbSocialImage>();
            await _sqlDataSource.EnsureTable<DbEmployeeImage>();
            await _sqlDataSource.EnsureTable<DbAccountImage>();
        }

        /// <summary>
        /// Only the Wifi status counts; every other NetworkStatus value returns false and blocks
        /// the background employee refresh.
        /// </summary>
        private bool HasFreeInternetConnection()
        {
            var networkStatus = _reachability.GetNetworkStatus();
            return networkStatus == NetworkStatus.Wifi;
        }

        /// <summary>
        /// A null stream gives null. Otherwise the whole stream is copied into memory and returned
        /// as a new array.
        /// </summary>
        private static byte[] CreateByteArray(Stream input)
        {
            if (input == null) return null;
            
            using (MemoryStream ms = new MemoryStream()) 
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// One queued download: the target Uri and the callback of the request that first enqueued it.
    /// </summary>
    internal class ProcessImage
    {
        public Uri ImageUri { get; set; }
        public Action<byte[]> ImageLoaded { get; set; }
    }

    /// <summary>
    /// Serialises downloads through one background worker and lets repeat requests for a Uri that
    /// is still pending share the result. All of its state is static and shared by every instance.
    /// </summary>
    internal class ImageProcessor
    {
        /// <summary>
        /// Each constructor overwrites this field, so downloads use the data source of the most
        /// recently created ImageProcessor.
        /// </summary>
        private static ISynergyImageDataSource _synergyImageDataSource;

        /// <summary>
        /// Holds one entry per distinct Uri waiting to be downloaded.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentQueue<ProcessImage> ImageQueue = new System.Collections.Concurrent.ConcurrentQueue<ProcessImage>();
        /// <summary>
        /// Maps each pending Uri to every callback waiting on it, the first one included. An entry
        /// is removed when its download finishes, so a later request starts a new download.
        /// </summary>
        private static readonly Dictionary<Uri, List<Action<byte[]>>> InQueue = new Dictionary<Uri, List<Action<byte[]>>>();
        
        /// <summary>
        /// Lock only guards starting the worker. AddLock guards InQueue and the worker's decision
        /// to stop, so Add and the worker never disagree about whether the queue is empty.
        /// </summary>
        private static readonly object Lock = new object();
        private static readonly object AddLock = new object();

        private static Task _currentTask;

        public ImageProcessor(ISynergyImageDataSource synergyImageDataSource)
        {
            _synergyImageDataSource = synergyImageDataSource;
        }

        /// <summary>
        /// Pending callbacks are dropped without being called. A download already in flight still
        /// finishes and calls its own first callback through the fallback in RunLoop.
        /// </summary>
        public void Clear()
        {
            lock (AddLock)
            {
                InQueue.Clear();
                while (!ImageQueue.IsEmpty)
                {
                    ImageQueue.TryDequeue(out _);
                }
            }
        }

        /// <summary>
        /// The first request for a Uri enqueues it and makes sure a worker is running. Further
        /// requests while it is pending only add their callback to the list.
        /// </summary>
        public void Add(Uri imageUri, Action<byte[]> imageLoaded)
        {
            lock (AddLock)
            {
                if (!InQueue.ContainsKey(imageUri))
                {
                    InQueue.Add(imageUri, new List<Action<byte[]>> { imageLoaded });
                    ImageQueue.Enqueue(new ProcessImage { ImageUri = imageUri, ImageLoaded = imageLoaded });
                    // Because this is called while AddLock is still held, the worker cannot see an
                    // empty queue and exit between the enqueue and this check, so the new item is
                    // never stranded.
                    RunLoop();
                }
                else
                {
                    InQueue[imageUri].Add(imageLoaded);
                }
            }
        }

        /// <summary>
        /// Double-checked start of at most one worker. The worker downloads one item at a time,
        /// awaiting each fetch, and exits when the queue is empty.
        /// </summary>
        private static void RunLoop()
        {
            if (_currentTask == null || _currentTask.IsCompleted)
            {
                lock (Lock)
                {
                    if (_currentTask == null || _currentTask.IsCompleted)
                    {
                        _currentTask = Task.Run(async () =>
                        {
                            while (true)
                            {
                                lock (AddLock)
                                {
                                    if (ImageQueue.IsEmpty)
                                    {
                                        // Clearing _currentTask under AddLock lets the next Add
                                        // start a new worker right away instead of relying on the
                                        // task showing IsCompleted.
                                        _currentTask = null;
                                        return;
                                    }
                                }

                                // Can fail only if Clear emptied the queue after the emptiness
                                // check; the loop then checks again and exits.
                                if (ImageQueue.TryDequeue(out var img))
                                {
                                    // A failed download delivers null to the waiting callbacks and
                                    // the worker carries on with the remaining queued items.
                                    byte[] imageBytes = null;
                                    try
                                    {
                                        imageBytes = await _synergyImageDataSource.GetImageAsync(img.ImageUri);
                                    }
                                    catch (Exception) { }
                                    var delivered = false;

                                    List<Action<byte[]>> actions;
                                    // The callbacks are taken and the key removed in one step, so
                                    // an Add for this Uri after this point starts a fresh download
                                    // instead of joining a list that has already been delivered.
                                    lock (AddLock)
                                    {
                                        if (InQueue.TryGetValue(img.ImageUri, out actions))
                                        {
                                            InQueue.Remove(img.ImageUri);
                                        }
                                    }

                                    if (actions != null)
                                    {
                                        // Callbacks run on the worker thread in the order they
                                        // were registered, before the next item is downloaded.
                                        foreach (var action in actions)
                                        {
                                            action(imageBytes);
                                            // Delegate equality compares target and method. The
                                            // first callback is normally in the list, so delivered
                                            // becomes true there; the fallback below covers the
                                            // case where Clear removed the entry.
                                            if (action.Equals(img.ImageLoaded))
                                            {
                                                delivered = true;
                                            }
                                        }
                                    }
                                    if (!delivered)
                                    {
                                        img.ImageLoaded.Invoke(imageBytes);
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }
    }
}
