/*
 * Contract for taking or picking an image, which also covers its setup and clean-up.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace CyveTix.App.Interfaces
{
	public interface IMediaHandler
	{
		event EventHandler<Stream> ImageFinished;

		event EventHandler ImageCancelled;

		bool IsCameraAvailable { get; }

		bool IsTakePhotoSupported { get; }

		bool IsPickFileSupported { get; }

        Task Initialize();

        void CleanUp();

		/// <summary>
		/// TakePicture and PickFromLibrary return nothing; the image comes back as a stream through
		/// ImageFinished, or ImageCancelled is raised instead.
		/// </summary>
		void TakePicture();

		void PickFromLibrary();

		/// <summary>
		/// Returns a stream for the image in the requested MediaSize.
		/// </summary>
		Stream ResizeAndRotate(MediaSize size, Stream image);
	}
}
