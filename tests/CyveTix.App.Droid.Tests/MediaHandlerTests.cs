/*
 * Drives the Android media handler through two library picks against a temporary data folder. The
 * first pick has no media file present and should raise ImageCancelled. The second pick has a 200
 * by 100 PNG in the media folder and should deliver the image through ImageFinished. Event results
 * go into TaskCompletionSources so the test can await each one with a five-second limit. The
 * delivered stream is then resized at MediaSize.Small and decoded to check its size.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CyveTix.App.Interfaces;
using SkiaSharp;
using Xunit;

namespace CyveTix.App.Droid.Tests
{
    /// <summary>
    /// A photo picked for an attachment: it arrives through ImageFinished and is sent at the size
    /// the user chose; with nothing to pick the pick is cancelled.
    /// </summary>
    [Collection("Device")]
    public class MediaHandlerTests
    {
        [Fact]
        public async Task APickedPhotoArrivesAndIsResized_NothingToPickCancels()
        {
            // A fresh folder per run, so a file left by an earlier run can't turn the first pick
            // into a success.
            var data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Xamarin.Essentials.Host.DataFolder.Location = data;
            try
            {
                var handler = new AndroidMediaHandler();
                var finished = new TaskCompletionSource<Stream>();
                var cancelled = new TaskCompletionSource<bool>();
                // TrySetResult, not SetResult, so a second raise of either event doesn't throw.
                handler.ImageFinished += (sender, image) => finished.TrySetResult(image);
                handler.ImageCancelled += (sender, e) => cancelled.TrySetResult(true);
                await handler.Initialize();

                handler.PickFromLibrary();
                Assert.True(await cancelled.Task.WaitAsync(TimeSpan.FromSeconds(5)));

                Directory.CreateDirectory(Path.Combine(data, "media"));
                using (var bitmap = new SKBitmap(200, 100))
                using (var file = File.Create(Path.Combine(data, "media", "receipt.png")))
                {
                    bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
                }
                handler.PickFromLibrary();
                var photo = await finished.Task.WaitAsync(TimeSpan.FromSeconds(5));

                using (var small = handler.ResizeAndRotate(MediaSize.Small, photo))
                using (var resized = SKBitmap.Decode(small))
                {
                    // Small is expected to be a quarter of each side here: 200 by 100 becomes 50
                    // by 25, keeping the aspect ratio.
                    Assert.Equal((50, 25), (resized.Width, resized.Height));
                }
                handler.CleanUp();
            }
            finally
            {
                // The data folder location is static, so it is reset even when an assertion fails.
                // Otherwise later tests would inherit this folder.
                Xamarin.Essentials.Host.DataFolder.Location = null;
            }
        }
    }
}
