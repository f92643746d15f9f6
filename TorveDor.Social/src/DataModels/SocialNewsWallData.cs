/*
 * Wraps the list of posts that make up a news wall.
 */
using System.Collections.Generic;

namespace TorveDor.Social.DataModels
{
    public class SocialNewsWallData 
    {
        public List<SocialPostData> Feeds  { get; set; }
    }
}
