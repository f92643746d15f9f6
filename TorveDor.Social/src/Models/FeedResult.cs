using System.Collections.Generic;
namespace TorveDor.Social.Models
{
    /// <summary>
    /// Feed result
    /// </summary>
    public class FeedResult
    {
        /// <summary>
        /// List of social feeds
        /// </summary>
        public List<SocialPost> List = new List<SocialPost>();
    }
}
