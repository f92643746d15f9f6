/*
 * Summarises likes on a post: a count, a flag, and the likers as shared-with list entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorveDor.Social.DataModels
{
    public class SocialLikeInfoData
    {
        public int LikeCount { get; set; }
        public bool LikeStatus { get; set; }
        public List<SocialSharedWithListData> LikeList { get; set; }
    }
}
