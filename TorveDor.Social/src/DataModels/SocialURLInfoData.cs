/*
 * Holds the preview details of a linked URL: title, link, text, image, favicon, provider, author
 * and video.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialURLInfoData
    {
        public string UrlTitle { get; set; }
        public string UrlLink { get; set; }
        public string UrlText { get; set; }
        public string UrlImgSrc { get; set; }
        public string UrlFavIcon { get; set; }
        public string UrlProvider { get; set; }
        public string UrlAuthor { get; set; }
        public string UrlVideo { get; set; }
    }
}
