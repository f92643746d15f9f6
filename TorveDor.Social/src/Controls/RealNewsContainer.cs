/*
 * Builds a bindable view model for one social post, which exposes its title, a date label, a
 * summary, formatted full text and a photo. The constructor copies and derives the text fields and
 * takes the photo from `CoreImageLoader.TryGetImage` when that returns one. Until a photo is
 * loaded, `GetImage` returns a default placeholder. `LoadImage` fetches the photo on a background
 * task, stores it and passes it to the caller's callback.
 */
using CyveTix.Synergy.Helpers;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

using Translator = CyveTix.App.Helpers.Translator;
using PropertyChanged;
using System.Threading.Tasks;
using CyveTix.App.Helpers;

namespace TorveDor.Social.Controls
{
   [AddINotifyPropertyChangedInterface]
   public class RealNewsContainer
   {
      /// <summary>
      /// Set once a photo exists, whether from the cache in the constructor or a later load.
      /// `GetImage` and `LoadImage` both branch on it.
      /// </summary>
      bool _isImageLoaded;

      readonly string _imageUrl;

      readonly ImageSource _defaultImage;

      public RealNewsContainer(SocialPost post,
                                bool shortenSummary = true,
                                bool bannerVisible = true)
      {
         _imageUrl = post.ImageSource;
         _defaultImage = ImageLoader.DefaultPhotoImage();

         Title = post.Title;
         DateLabel = post.CreatedDateFormatted;
         BannerVisible = bannerVisible;

         if (shortenSummary)
         {
            FullText = post.Content;
         }
         else
         {
            // Links inside the rich content are routed to `HandleUrl` when tapped.
            FullText = SocialHelpers.FormatRichContent(post.ContentBlocks, post.Content, HandleUrl, isHtml: post.IsHtmlContent);
         }

         // Only a strictly later modified date adds the suffix, so equal dates leave the label
         // unchanged.
         if (post.ModifiedDate > post.CreatedDate)
         {
            DateLabel += " - " + Translator.TranslateToDo("Modified");
         }

         // When shortening is off, the post's own `Summary` is used even if it is blank.
         if (string.IsNullOrWhiteSpace(post.Summary) && shortenSummary)
         {
            string summary = post.Content;
            // For example, 500 characters of content become the first 437 plus "...", which is 440
            // in total. Content of 440 characters or fewer is kept whole, and null content stays
            // null.
            if (summary?.Length > 440)
            {
               summary = summary.Substring(0, 437) + "...";
            }

            Summary = summary;
         }
         else
         {
            Summary = post.Summary;
         }

         var image = CoreImageLoader.TryGetImage(_imageUrl);
         if (image != null)
         {
            Image = image;
            _isImageLoaded = true;
         }
      }

      public ImageSource Image { get; set; }
      public string Title { get; set; }
      public string Summary { get; set; }
      public FormattedString FullText { get; set; }
      public string DateLabel { get; set; }
      public string NewsLabel => Translator.Translate("32264", "News");
      public bool BannerVisible { get; set; }

      public ImageSource GetImage()
      {
         if (!_isImageLoaded)
         {
            return _defaultImage;
         }

         return Image;
      }

      public void LoadImage(Action<ImageSource> imageLoaded)
      {
         if (imageLoaded is null)
         {
            return;
         }

         if (!_isImageLoaded)
         {
            if (!string.IsNullOrWhiteSpace(_imageUrl))
            {
               // This runs on the thread pool and does not wait. If the loader yields null,
               // nothing is stored and the callback never fires, so the placeholder stays.
               _ = Task.Run(() =>
               {
                  ImageLoader.LoadImage(_imageUrl, (image, isLarge) =>
                  {
                     if (image != null)
                     {
                        Image = image;
                        _isImageLoaded = true;
                        imageLoaded(Image);
                     }
                  });
               }).ConfigureAwait(false);
            }
         }
      }

      void HandleUrl(EntityStyle obj)
      {
         // Only absolute URIs are opened; relative or malformed URLs are ignored, and the launch
         // is not awaited.
         if (!string.IsNullOrEmpty(obj.URL) && Uri.TryCreate(obj.URL, UriKind.Absolute, out var uri))
         {
            _ = Launcher.OpenAsync(uri);
         }
      }
   }
}
