// Stand-in for FFImageLoading.Forms.CachedImage and FFImageLoading.Svg.Forms.SvgCachedImage: plain
// Xamarin.Forms images (nothing is cached or drawn here).
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        /// <summary>The image shown while Source loads.</summary>
        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }
}

// Imported by the parts; none of its transformations is used.
namespace FFImageLoading.Transformations { internal static class ImportedNamespace { } }
