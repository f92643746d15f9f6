/*
 * Resolves a single IImageEngine lazily from the IoC container and turns the byte arrays it
 * returns into Xamarin.Forms ImageSource objects. Every public method goes through GetInstance.
 * When no engine is available, the getters return null, Clear does nothing, and the LoadImage
 * variants never invoke their callback. ImageSourceFromBytes picks an SVG or a plain stream source
 * by looking for svg tags in the bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DryIoc;
using CyveTix.DataSources.Interfaces;
using FFImageLoading.Forms;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;

namespace CyveTix.App.Helpers
{
    public static class ImageLoader
    {
        private static readonly object SyncRoot = new object();
        private static volatile IImageEngine _instance;
        /// <summary>
        /// Set once the first resolution finishes, so a null result from the container is cached
        /// and the outer check in GetInstance skips the lock afterwards.
        /// </summary>
        private static volatile bool _triedGetInstance;

        public static void Clear()
        {
            var instance = GetInstance();

            instance?.Clear();
        }

        public static async Task<ImageSource> LoadEmployeeImageAsync(int employeeId)
        {
            var instance = GetInstance();

            if (instance != null)
            {
                return ImageSourceFromBytes(await instance.LoadEmployeeImageAsync(employeeId));
            }

            return null;

        }

        public static async Task<ImageSource> LoadAccountImageAsync(Guid accountId)
        {
            var instance = GetInstance();

            if (instance != null)
            {
                return ImageSourceFromBytes(await instance.LoadAccountImageAsync(accountId));
            }

            return null;
        }

        public static async Task<ImageSource> LoadContactImageAsync(Guid contactId)
        {
            var instance = GetInstance();

            if (instance != null)
            {
                return ImageSourceFromBytes(await instance.LoadContactImageAsync(contactId));
            }

            return null;
        }

        public static ImageSource TryGetEmployeeImage(int employeeId)
        {
            return ImageSourceFromBytes(GetInstance()?.TryGetEmployeeImage(employeeId));
        }

        public static ImageSource TryGetImage(string url)
        {
            return ImageSourceFromBytes(GetInstance()?.TryGetImage(url));
        }

        public static void LoadImage(string imageUrl, Action<ImageSource, bool> imageLoaded)
        {
            // The bytes are converted inside the engine's callback, so imageLoaded receives an
            // ImageSource, or null for empty bytes, together with the engine's isLarge flag
            // unchanged.
            GetInstance()?.LoadImage(imageUrl, (bytes, isLarge) =>
            {
                ImageSource img = ImageSourceFromBytes(bytes);

                imageLoaded(img, isLarge);
            });
        }

        public static void LoadImage(string imageUrl, int identifier, Action<ImageSource, int, bool> imageLoaded)
        {
            // The identifier goes to the engine, and the imageId the engine reports is forwarded
            // untouched to imageLoaded.
            GetInstance()?.LoadImage(imageUrl, identifier, (bytes, imageId, isLarge) =>
            {
                ImageSource img = ImageSourceFromBytes(bytes);

                imageLoaded(img, imageId, isLarge);
            });
        }

        public static void LoadSmallImage(string imageUrl, Action<ImageSource, bool> imageLoaded)
        {
            GetInstance()?.LoadSmallImage(imageUrl, (bytes, isLarge) =>
            {
                ImageSource img = ImageSourceFromBytes(bytes);

                imageLoaded(img, isLarge);
            });
        }

        public static void LoadSmallImage(string imageUrl, int identifier, Action<ImageSource, int, bool> imageLoaded)
        {
            GetInstance()?.LoadSmallImage(imageUrl, identifier, (bytes, imageId, isLarge) =>
            {
                ImageSource img = ImageSourceFromBytes(bytes);

                imageLoaded(img, imageId, isLarge);
            });
        }

        public static ImageSource DefaultEmployeeImage()
        {
            return ImageSourceFromBytes(GetInstance()?.DefaultEmployeeImage());
        }


        /// <summary>
        /// The picture for an account without a photo. The engine has one for all account types,
        /// so the type code doesn't change it.
        /// </summary>
        public static ImageSource DefaultAccountImage(string accountTypeCode = null)
        {
            return ImageSourceFromBytes(GetInstance()?.DefaultAccountImage());
        }

        public static ImageSource DefaultContactImage()
        {
            return ImageSourceFromBytes(GetInstance()?.DefaultContactImage());
        }

        public static ImageSource DefaultPhotoImage()
        {
            return ImageSourceFromBytes(GetInstance()?.DefaultPhotoImage());
        }

        private static IImageEngine GetInstance()
        {
            // The fast path reads the volatile fields without locking. The second null check
            // inside the lock keeps two threads that both passed the outer test from resolving
            // twice.
            if (_instance == null && !_triedGetInstance)
            {
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = IoC.Container.Resolve<IImageEngine>();

                        _triedGetInstance = true;
                    }
                }
            }

            return _instance;
        }

        private static ImageSource ImageSourceFromBytes(byte[] image)
        {
            // Null and zero-length arrays both become null, so callers see a missing image the
            // same way as a missing engine.
            if (image == null || !image.Any())
            {
                return null;
            }

            // The text is used only to look for markup: an array containing both "<svg" and
            // "</svg>" is treated as SVG, and anything else as a raster stream.
            var imageDescription = Encoding.Default.GetString(image);

            ImageSource imgSourceStream = null;
            if(imageDescription.Contains("<svg") && imageDescription.Contains("</svg>"))
            {
                // The factory wraps the same array in a new MemoryStream on every call, so the
                // source can be read more than once.
                imgSourceStream = SvgImageSource.FromStream(() => new MemoryStream(image));
            }
            else
            {
                imgSourceStream = ImageSource.FromStream(() => new MemoryStream(image));
            }
            
            
            return imgSourceStream;
        }
    }
}
