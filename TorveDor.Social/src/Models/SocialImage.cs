using Xamarin.Forms;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// One photo slot of a post: where the photo comes from, and the picture once it is loaded.
    /// </summary>
    public class SocialImage
    {
        public string ImageUrl { get; set; }

        public ImageSource Image { get; set; }

        public bool IsImageLoaded { get; set; }
    }
}
