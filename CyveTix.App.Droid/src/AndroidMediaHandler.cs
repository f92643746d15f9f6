/*
 * Wraps the media plug-in for camera capture, library picking and resizing. Both kinds of pick
 * share one cancellation source and report back through events rather than a return value.
 * Initialize makes a fresh source and CleanUp cancels it, so after CleanUp a pick needs Initialize
 * first. Resizing goes through a temporary JPEG file that is deleted once its bytes have been
 * read.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Calvetro.Plugin.MediaHandler;
using Calvetro.Plugin.MediaHandler.Abstractions;
using CyveTix.App.Interfaces;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// Takes and picks photos through the media plug-in; the photo arrives through ImageFinished,
    /// a cancelled pick through ImageCancelled.
    /// </summary>
    public class AndroidMediaHandler : IMediaHandler
    {
        /// <summary>
        /// Once cancelled, this source cancels every later pick at once until Initialize replaces
        /// it.
        /// </summary>
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        public event EventHandler<Stream> ImageFinished;

        public event EventHandler ImageCancelled;

        /// <summary>
        /// Read through CrossMedia.Current on every access, never cached.
        /// </summary>
        private static IMedia Media => CrossMedia.Current;

        public bool IsCameraAvailable => Media.IsCameraAvailable;

        public bool IsTakePhotoSupported => Media.IsTakePhotoSupported;

        public bool IsPickFileSupported => Media.IsPickPhotoSupported;

        public Task Initialize()
        {
            _cancellation = new CancellationTokenSource();
            return Media.Initialize();
        }

        /// <summary>
        /// Cancels a pick that is still open.
        /// </summary>
        public void CleanUp()
        {
            _cancellation.Cancel();
        }

        public void TakePicture()
        {
            Deliver(Media.TakePhotoAsync(new StoreCameraMediaOptions { SaveToAlbum = false }, _cancellation.Token));
        }

        public void PickFromLibrary()
        {
            Deliver(Media.PickPhotoAsync(new PickMediaOptions { RotateImage = true }, _cancellation.Token));
        }

        /// <summary>
        /// Callers return straight away, and the result arrives later through one of the two
        /// events.
        /// </summary>
        private async void Deliver(Task<MediaFile> pick)
        {
            MediaFile file = null;
            try
            {
                file = await pick;
            }
            catch (OperationCanceledException)
            {
            }

            // A cancelled pick and a pick that returned no file both end up here as
            // ImageCancelled.
            if (file == null)
            {
                ImageCancelled?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                ImageFinished?.Invoke(this, file.GetStream());
            }
        }

        /// <summary>
        /// Small, medium and large are a quarter, half and three quarters of the photo; original and
        /// none keep it as it is.
        /// </summary>
        public Stream ResizeAndRotate(MediaSize size, Stream image)
        {
            // A GUID name keeps concurrent resizes from sharing a temporary file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            using (var file = File.Create(path))
            {
                // Copies from the stream's current position, and the caller keeps ownership of the
                // image stream.
                image.CopyTo(file);
            }

            var photoSize = size == MediaSize.Small ? PhotoSize.Small
                : size == MediaSize.Medium ? PhotoSize.Medium
                : size == MediaSize.Large ? PhotoSize.Large
                : PhotoSize.Full;
            var media = new MediaFile(path, Path.GetFileName(path));
            // Blocks until the plug-in has rewritten the file at path in place.
            Media.ResizeAndCompress(media, new ResizeOptions { PhotoSize = photoSize }).Wait();
            // The bytes are read completely before the file is deleted, so the stream returned
            // does not depend on the file.
            var result = new MemoryStream(File.ReadAllBytes(path));
            File.Delete(path);
            return result;
        }
    }
}
