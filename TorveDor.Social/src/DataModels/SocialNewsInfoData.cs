/*
 * Holds the title, link, text and image source shown for a news entry.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialNewsInfoData
    {
        public string DocTitle { get; set; }
        public string DocLink { get; set; }
        public string DocText { get; set; }
        public string DocImgSrc { get; set; }
        
    }
}
