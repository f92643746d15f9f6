/*
 * Holds a message sender's avatar, keyed either by an image URL or by an employee resource id.
 * Each constructor first tries a synchronous cache lookup for its kind of key. Until an image is
 * loaded, `GetImage` returns the default employee image. `LoadImage` starts a background load that
 * prefers the id path over the URL. It then stores the result in `SenderImage` and hands it to the
 * callback.
 */
using CyveTix.Synergy.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using PropertyChanged;
using CyveTix.App.Helpers;

namespace TorveDor.Social.Controls
{
   [AddINotifyPropertyChangedInterface]
   public class SenderImageContainer
   {
      bool _isImageLoaded;

      /// <summary>
      /// Null when built from a URL, and `LoadImage` uses that to choose the URL path.
      /// </summary>
      readonly int? _resId;
      readonly string _imageUrl;

      public ImageSource SenderImage { get; private set; }

      public SenderImageContainer(string imageUrl)
      {
         _isImageLoaded = false;
         _imageUrl = imageUrl;

         var image = CoreImageLoader.TryGetImage(imageUrl);
         if (image != null)
         {
            SenderImage = image;
            _isImageLoaded = true;
         }
      }

      public SenderImageContainer(int resId)
      {
         _isImageLoaded = false;
         _resId = resId;

         var image = ImageLoader.TryGetEmployeeImage(resId);
         if (image != null)
         {
            SenderImage = image;
            _isImageLoaded = true;
         }
      }

      public ImageSource GetImage()
      {
         if (!_isImageLoaded)
         {
            return ImageLoader.DefaultEmployeeImage();
         }

         return SenderImage;
      }

      public void LoadImage(Action<ImageSource> imageLoaded)
      {
         if (imageLoaded is null)
         {
            return;
         }

         if (!_isImageLoaded)
         {
            // This load is not awaited, so `LoadImage` returns before the image arrives.
            _ = Task.Run(() =>
            {
               if (_resId.HasValue)
               {
                  HandleResIdImageLoading(_resId.Value, imageLoaded);
               }
               else if (!string.IsNullOrWhiteSpace(_imageUrl))
               {
                  HandleUrlImageLoading(_imageUrl, imageLoaded);
               }
            }).ConfigureAwait(false);
         }
      }

      /// <summary>
      /// The callback fires only for a non-null image, so a failed URL load leaves the default in
      /// place.
      /// </summary>
      void HandleUrlImageLoading(string imageUrl, Action<ImageSource> imageAction)
      {
         ImageLoader.LoadImage(imageUrl, (image, isLarge) =>
         {
            if (image != null)
            {
               SenderImage = image;
               _isImageLoaded = true;
               imageAction(SenderImage);
            }
         });
      }

      async void HandleResIdImageLoading(int resId, Action<ImageSource> imageAction)
      {
         // Unlike the URL path, this path sets the loaded flag and calls back even if the returned
         // image is null.
         SenderImage = await ImageLoader.LoadEmployeeImageAsync(resId);
         _isImageLoaded = true;
         imageAction(SenderImage);
      }
   }
}
