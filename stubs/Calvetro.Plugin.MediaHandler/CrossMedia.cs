// Stands in for Calvetro.Plugin.MediaHandler, the media picker: a device service. The device has
// no camera and no gallery app, so what the user picks or takes is the newest fitting file in the
// "media" folder of the device's data folder; the app gets a copy of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calvetro.Plugin.MediaHandler.Abstractions;
using SkiaSharp;

namespace Calvetro.Plugin.MediaHandler
{
    /// <summary>A kind of file the picker can be asked for, known by its extensions.</summary>
    public sealed class MediaType
    {
        private readonly string[] _extensions;

        internal MediaType(string name, params string[] extensions)
        {
            Name = name;
            _extensions = extensions;
        }

        public string Name { get; }

        internal bool Matches(string path) =>
            _extensions.Length == 0 || _extensions.Contains(Path.GetExtension(path).ToLowerInvariant());
    }

    public sealed class MediaTypes
    {
        internal MediaTypes()
        {
        }

        public MediaType Any { get; } = new MediaType("Any");

        public MediaType Image { get; } = new MediaType("Image", ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic");

        internal MediaType Video { get; } = new MediaType("Video", ".mp4", ".mov", ".3gp", ".mkv", ".webm", ".avi");
    }

    /// <summary>The picker's options with the texts of its own multi-select screen.</summary>
    public class CustomPickMediaOptions : PickMediaOptions
    {
        public CustomPickMediaOptions(PickMediaOptions options)
        {
            if (options == null)
                return;
            RotateImage = options.RotateImage;
            SaveMetaData = options.SaveMetaData;
            CompressionQuality = options.CompressionQuality;
        }

        public string AddButtonText { get; set; }

        public string CancelButtonText { get; set; }

        public string AlbumSegmentText { get; set; }

        public string PhotosSegmentText { get; set; }

        public string SelectedItemsText { get; set; }

        public string SelectItemsText { get; set; }
    }

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();
    }

    internal sealed class DeviceMedia : IMedia
    {
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public bool IsPickVideoSupported => true;

        public MediaTypes MediaType { get; } = new MediaTypes();

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<List<MediaFile>> PickFilesAsync(MediaType[] mediaTypes, CancellationToken token) =>
            Task.FromResult(AsList(Pick(token, null, mediaTypes ?? new[] { MediaType.Any })));

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options, CancellationToken token) =>
            Task.FromResult(Pick(token, options, MediaType.Image));

        public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options, CancellationToken token) =>
            Task.FromResult(AsList(Pick(token, options, MediaType.Image)));

        public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options, MultiPickerOptions multiPickerOptions, CancellationToken token) =>
            PickPhotosAsync(options, token);

        public Task<MediaFile> PickVideoAsync(PickMediaOptions options, CancellationToken token) =>
            Task.FromResult(Pick(token, options, MediaType.Video));

        /// <summary>The camera's photo is the newest image the device holds.</summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token) =>
            Task.FromResult(Pick(token, null, MediaType.Image));

        public Task ResizeAndCompress(MediaFile file, ResizeOptions options)
        {
            if (file == null || options == null)
                return Task.CompletedTask;
            var percent = options.PhotoSize == PhotoSize.Small ? 25
                : options.PhotoSize == PhotoSize.Medium ? 50
                : options.PhotoSize == PhotoSize.Large ? 75
                : 100;
            if (percent == 100 && file.CompressionQuality >= 100)
                return Task.CompletedTask;

            SKEncodedImageFormat format;
            SKBitmap scaled;
            using (var codec = SKCodec.Create(file.Path))
            {
                if (codec == null)
                    return Task.CompletedTask; // not an image: it is sent as it is
                format = codec.EncodedFormat == SKEncodedImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
                using (var original = SKBitmap.Decode(codec))
                {
                    var info = new SKImageInfo(Math.Max(1, original.Width * percent / 100), Math.Max(1, original.Height * percent / 100));
                    scaled = original.Resize(info, SKFilterQuality.High);
                }
            }
            using (scaled)
            using (var image = SKImage.FromBitmap(scaled))
            using (var data = image.Encode(format, file.CompressionQuality))
            using (var stream = File.Create(file.Path))
            {
                data.SaveTo(stream);
            }
            return Task.CompletedTask;
        }

        private static List<MediaFile> AsList(MediaFile file) => file == null ? null : new List<MediaFile> { file };

        /// <summary>
        /// Copies the newest file of the device's media folder that fits, into the app's cache;
        /// null, as when the user cancels, where there is none.
        /// </summary>
        private static MediaFile Pick(CancellationToken token, PickMediaOptions options, params MediaType[] mediaTypes)
        {
            token.ThrowIfCancellationRequested();
            var dataFolder = Xamarin.Essentials.Host.DataFolder.Location;
            var mediaFolder = Path.Combine(dataFolder, "media");
            if (!Directory.Exists(mediaFolder))
                return null;
            var source = new DirectoryInfo(mediaFolder).GetFiles()
                .Where(f => mediaTypes.Any(t => t.Matches(f.Name)))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();
            if (source == null)
                return null;
            var copyFolder = Path.Combine(dataFolder, "cache", "media", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(copyFolder);
            var copy = source.CopyTo(Path.Combine(copyFolder, source.Name));
            return new MediaFile(copy.FullName, source.Name)
            {
                CompressionQuality = Math.Clamp(options?.CompressionQuality ?? 100, 1, 100)
            };
        }
    }
}

namespace Calvetro.Plugin.MediaHandler.Enum
{
    // A part imports this namespace and uses nothing from it; this type only makes it exist.
    internal static class NamespaceMarker
    {
    }
}
