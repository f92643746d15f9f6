using DryIoc;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels;
using FFImageLoading.Svg.Forms;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Helper class for image loading neatly
    /// shared between native apps and this library
    /// </summary>
    public static class CoreImageLoader
    {
        /// <summary>
        /// Current instance, retrieved using IoC resolution
        /// </summary>
        private static volatile ICoreImageEngine _instance;

        /// <summary>
        /// Current instance, retrieved using IoC resolution
        /// </summary>
        private static volatile IBaseImageEngine _platformInstance;

        /// <summary>
        /// Shared by both lazy lookups, so resolving one engine briefly blocks resolving the other.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Tried to get a valid ImageLoader instance already
        /// </summary>
        private static volatile bool _triedGetInstance;

        /// <summary>
        /// Tried to get a valid ImageLoader instance already
        /// </summary>
        private static volatile bool _triedGetPlatformInstance;

        /// <summary>
        /// Clear the image cache
        /// </summary>
        public static void Clear()
        {
            // Does nothing when no engine is registered.
            GetInstance()?.Clear();
        }

        /// <summary>
        /// Load an image for an employee
        /// </summary>
        /// <param name="employeeId">Employee identifier</param>
        public static async Task<ImageSource> LoadEmployeeImageAsync(int employeeId)
        {
            // Employee photo loading goes through the platform engine, not the core engine used
            // for cached lookups.
            var pImageEngine = GetPlatformInstance();
            if (pImageEngine != null)
            {
                var deBytes = await pImageEngine.LoadEmployeeImageAsync(employeeId);
                return ImageSourceFromBytes(deBytes);
            }
            // Returns null when no platform engine is registered, the same as an image with no
            // bytes.
            return null;
        }

        /// <summary>
        /// Load an image for an employee
        /// </summary>
        /// <param name="employeeId">Employee identifier</param>
        public static async Task<byte[]> LoadEmployeeImageBytesAsync(int employeeId)
        {
            var pImageEngine = GetPlatformInstance();
            if (pImageEngine != null)
            {
                return await pImageEngine.LoadEmployeeImageAsync(employeeId);
            }
            return null;
        }

        /// <summary>
        /// Try to get an image for an employee
        /// </summary>
        /// <param name="employeeId">Employee identifier</param>
        public static byte[] TryGetEmployeeImageBytes(int employeeId)
        {
            var instance = GetInstance();
            return instance?.TryGetEmployeeImage(employeeId);
        }

        /// <summary>
        /// Try to get an image for an employee
        /// </summary>
        /// <param name="employeeId">Employee identifier</param>
        public static ImageSource TryGetEmployeeImage(int employeeId)
        {
            // Null or empty bytes from the cache give a null image source.
            var tgeieBytes = TryGetEmployeeImageBytes(employeeId);
            return ImageSourceFromBytes(tgeieBytes);
        }

        /// <summary>
        /// Default image
        /// </summary>
        public static ImageSource DefaultEmployeeImage()
        {
            return ImageSourceFromBytes(GetInstance()?.DefaultEmployeeImage());
        }

        /// <summary>
        /// Load an image and have it exposed in Xamarin.Forms compatible format
        /// </summary>
        /// <param name="imageUrl">Image url, can be http,ms-appx or whatever protocol the image engine support</param>
        /// <param name="imageLoaded">Callback when image is loaded, will be null if the image is not an image</param>
        public static void LoadImage(string imageUrl, Action<ImageSource, bool> imageLoaded)
        {
            var instance = GetInstance();
            if (instance != null)
            {
                instance.LoadImage(
                    imageUrl,
                    (bytes, isLarge) =>
                    {
                        // Conversion happens inside the engine's callback, so it runs on whatever
                        // thread the engine uses.
                        var imageResource = ImageSourceFromBytes(bytes);
                        imageLoaded.Invoke(imageResource, isLarge);
                    });
            }
        }

        /// <summary>
        /// Load an image and have it exposed in Xamarin.Forms compatible format
        /// </summary>
        /// <param name="imageUrl">Image url, can be http,ms-appx or whatever protocol the image engine support</param>
        /// <param name="imageLoaded">Callback when image is loaded, will be null if the image is not an image</param>
        public static void LoadImageAsBytes(string imageUrl, Action<byte[], bool> imageLoaded)
        {
            var instance = GetInstance();
            if (instance != null)
            {
                instance.LoadImage(imageUrl, (bytes, isLarge) => { imageLoaded.Invoke(bytes, isLarge); });
            }
        }

        /// <summary>
        /// Load an thumbnail for an image
        /// </summary>
        /// <param name="imageUrl">Image url, can be http,ms-appx or whatever protocol the image engine support</param>
        public static void LoadSmallImage(string imageUrl, Action<ImageSource, bool> imageLoaded)
        {
            var instance = GetInstance();
            if (instance != null)
            {
                instance.LoadSmallImage(imageUrl, (bytes, isLarge) =>
                    {
                        var imageResource = ImageSourceFromBytes(bytes);
                        imageLoaded.Invoke(imageResource, isLarge);
                    });
            }
        }

        /// <summary>
        /// Try to get a image from HTTP memory cache with equal url
        /// </summary>
        /// <param name="url">The url to look for</param>
        public static ImageSource TryGetImage(string url)
        {
            var instance = GetInstance();
            // Null when no engine is registered or the url is not cached.
            var result = instance?.TryGetImage(url);
            return ImageSourceFromBytes(result);
        }

        /// <summary>
        /// Load an thumbnail and have it exposed in Xamarin.Forms compatible format
        /// </summary>
        /// <param name="imageUrl">Image url, can be http,ms-appx or whatever protocol the image engine support</param>
        /// <param name="identifier">INdex to ensure the correct image is updated in a grid or list view</param>
        /// <param name="imageLoaded">Callback when image is loaded, will be null if the image is not an image</param>
        public static void LoadSmallImage(string imageUrl, int identifier, Action<ImageSource, int, bool> imageLoaded)
        {
            var instance = GetInstance();
            instance?.LoadSmallImage(imageUrl, identifier, (bytes, imageId, isLarge) =>
            {
                {
                    var imageResource = ImageSourceFromBytes(bytes);
                    imageLoaded.Invoke(imageResource, imageId, isLarge);
                }
            });
        }

        /// <summary>
        /// Load an image and have it exposed in Xamarin.Forms compatible format
        /// </summary>
        /// <param name="imageUrl">Image url, can be http,ms-appx or whatever protocol the image engine support</param>
        /// <param name="identifier">Index to ensure the correct image is updated in a grid or list view</param>
        /// <param name="imageLoaded">Callback when image is loaded, will be null if the image is not an image</param>
        public static void LoadImage(string imageUrl, int identifier, Action<ImageSource, int, bool> imageLoaded)
        {
            var instance = GetInstance();
            instance?.LoadImage(imageUrl, identifier, (bytes, imageId, isLarge) =>
            {
                var imageResource = ImageSourceFromBytes(bytes);
                imageLoaded.Invoke(imageResource, imageId, isLarge);
            });
        }

        /// <summary>
        ///  Helper to use bytes for a Xamarin.Forms image
        /// </summary>
        /// <param name="image">Bytes</param>
        public static ImageSource ImageSourceFromBytes(byte[] image)
        {
            // Null or empty input yields null rather than an empty stream, so callers can show a
            // placeholder.
            if (image == null || !image.Any())
            {
                return null;
            }
            // The bytes are decoded as text only to sniff for SVG markup; the encoding need not be
            // calvetro because only ASCII tags are searched.
            var asString = Encoding.Default.GetString(image);
            ImageSource imageResource = null;
            // Both an opening and a closing tag are required, so a binary image that happens to
            // contain "<svg" once is still treated as a bitmap.
            if (asString.Contains("<svg") && asString.Contains("</svg>"))
            {
                // The factory creates a fresh stream on each call, because Xamarin.Forms may read
                // the source more than once and a consumed stream cannot be reread.
                imageResource = SvgImageSource.FromStream(() => new MemoryStream(image));
            }
            else
            {
                imageResource = ImageSource.FromStream(() => new MemoryStream(image));
            }
            return imageResource;
        }

        /// <summary>
        /// Get image platform instance using IoC
        /// </summary>
        private static IBaseImageEngine GetPlatformInstance()
        {
            // The volatile fields allow a lock-free fast path once an engine is resolved or a
            // lookup has already been tried.
            if (_platformInstance == null && !_triedGetPlatformInstance)
            {
                lock (SyncRoot)
                {
                    // Rechecked inside the lock so two threads racing past the outer test resolve
                    // only once.
                    if (_platformInstance == null)
                    {
                        _platformInstance = IoC.Container.Resolve<IBaseImageEngine>();
                        // Marked after the resolve call, so if Resolve throws the flag stays false
                        // and the next call tries again.
                        _triedGetPlatformInstance = true;
                    }
                }
            }
            return _platformInstance;
        }

        /// <summary>
        /// Get image instance using IoC
        /// </summary>
        private static ICoreImageEngine GetInstance()
        {
            // Same double-checked pattern as the platform lookup, with its own tried flag.
            if (_instance == null && !_triedGetInstance)
            {
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = IoC.Container.Resolve<ICoreImageEngine>();
                        _triedGetInstance = true;
                    }
                }
            }
            return _instance;
        }
    }
}
