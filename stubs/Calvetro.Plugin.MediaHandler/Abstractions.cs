// Stands in for Calvetro.Plugin.MediaHandler, the media picker (camera, photo library, files) that
// the parts call: the interface, the picked file and the options they pass.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Calvetro.Plugin.MediaHandler.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        bool IsPickVideoSupported { get; }

        /// <summary>The kinds of file that PickFilesAsync can be asked for.</summary>
        MediaTypes MediaType { get; }

        Task<List<MediaFile>> PickFilesAsync(MediaType[] mediaTypes, CancellationToken token);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options, CancellationToken token);

        Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options, CancellationToken token);

        Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options, MultiPickerOptions multiPickerOptions, CancellationToken token);

        Task<MediaFile> PickVideoAsync(PickMediaOptions options, CancellationToken token);

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token);

        /// <summary>Scales the picked image to the size asked for and compresses it, in place.</summary>
        Task ResizeAndCompress(MediaFile file, ResizeOptions options);
    }

    /// <summary>A picked or taken file: a copy of it that belongs to the app.</summary>
    public class MediaFile
    {
        public MediaFile(string path, string fileName)
        {
            Path = path;
            FileName = fileName;
        }

        public string Path { get; }

        public string FileName { get; }

        /// <summary>The JPEG quality (1 to 100) that ResizeAndCompress writes.</summary>
        internal int CompressionQuality { get; set; } = 100;

        public Stream GetStream() => File.OpenRead(Path);

        public Task<Stream> GetStreamAsync() => Task.FromResult(GetStream());
    }

    public class PickMediaOptions
    {
        public bool RotateImage { get; set; }

        public bool SaveMetaData { get; set; } = true;

        /// <summary>JPEG quality, 1 to 100.</summary>
        public int CompressionQuality { get; set; } = 100;
    }

    public class MultiPickerOptions
    {
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum MediaPickerModalPresentationStyle
    {
        CurrentContext
    }

    public class StoreCameraMediaOptions
    {
        public bool AllowCropping { get; set; }

        public CameraDevice DefaultCamera { get; set; }

        public bool SaveMetaData { get; set; } = true;

        public bool SaveToAlbum { get; set; }

        public MediaPickerModalPresentationStyle ModalPresentationStyle { get; set; }
    }

    public enum PhotoSize
    {
        None,
        Nothing,
        Small,
        Medium,
        Large,
        Full,
        Original,
        Custom
    }

    public class ResizeOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        /// <summary>Asked for by the callers; the stand-in's encoder writes no metadata.</summary>
        public bool SaveMetaData { get; set; }
    }
}
