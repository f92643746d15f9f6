/*
 * Container for one social entity of any kind: EntityType and EntityValue identify it, and typed
 * payload properties hold its details. Most payloads are lists read through ForceToListConverter
 * for their element type; UrlInfo, PollInfo and FeedInfo are single objects using default
 * deserialization, and FeedInfo nests a whole post.
 */
using System.Collections.Generic;
using CyveTix.Helpers;
using Newtonsoft.Json;

namespace TorveDor.Social.DataModels
{
    public class SocialEntityInfoData
    {
        /// <summary>
        /// A plain int, not an enum; this type makes no mapping from the number to a payload
        /// property.
        /// </summary>
        public int EntityType { get; set; }
        public string EntityValue { get; set; }
        /// <summary>
        /// DefaultImgSrc and ErrorMsg are typed object, so any JSON shape deserializes into them.
        /// </summary>
        public object DefaultImgSrc { get; set; }
        public object ErrorMsg { get; set; }

        [JsonConverter(typeof(ForceToListConverter<SocialActInfoData>))]
        public List<SocialActInfoData> ActInfo { get; set; }

        [JsonConverter(typeof(ForceToListConverter<SocialDocInfoData>))]
        public List<SocialDocInfoData> DocInfo { get; set; }

        [JsonConverter(typeof(ForceToListConverter<SocialProjectInfoData>))]
        public List<SocialProjectInfoData> ProjectInfo { get; set; }

        [JsonConverter(typeof(ForceToListConverter<SocialWorkspaceInfoData>))]
        public List<SocialWorkspaceInfoData> WorkspaceInfo { get; set; }

        public SocialURLInfoData UrlInfo { get; set; }

        [JsonConverter(typeof(ForceToListConverter<SocialPersonInfoData>))]
        public List<SocialPersonInfoData> PersonInfo { get; set; }

        [JsonConverter(typeof(ForceToListConverter<SocialEntityRequestInfoData>))]
        public List<SocialEntityRequestInfoData> RequestInfo { get; set; }

        [JsonConverter(typeof(ForceToListConverter<SocialItemData>))]
        public List<SocialItemData> ItemInfo { get; set; }

        [JsonConverter(typeof(ForceToListConverter<SocialOpportunityInfoData>))]
        public List<SocialOpportunityInfoData> OpportunityInfo { get; set; }

        public SocialPollInfoData PollInfo { get; set; }
        public SocialPostData FeedInfo { get; set; }
    }
}
