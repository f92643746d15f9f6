/*
 * Bundles the details of a linked entity: an integer EntityType, its value, one list per entity
 * kind (Acc, document, project, person, request, item, opportunity, workspace) and single URL,
 * poll and feed records. Newtonsoft reads each list through ForceToListConverter of its element
 * type rather than its default list handling. FeedInfoData itself holds an EntityInfoData, so the
 * two types can nest inside each other.
 */
using CyveTix.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CyveTix.App.DataModels.Chat
{
    public class EntityInfoData
    {
        public int EntityType { get; set; }
        public string EntityValue { get; set; }
        /// <summary>
        /// Typed object, so these two accept any JSON value, string or not.
        /// </summary>
        public object DefaultImgSrc { get; set; }
        public object ErrorMsg { get; set; }

        [JsonConverter(typeof(ForceToListConverter<ActInfoData>))]
        public List<ActInfoData> ActInfo { get; set; }
        [JsonConverter(typeof(ForceToListConverter<DocInfoData>))]
        public List<DocInfoData> DocInfo { get; set; }
        [JsonConverter(typeof(ForceToListConverter<ProjectInfoData>))]
        public List<ProjectInfoData> ProjectInfo { get; set; }
        [JsonConverter(typeof(ForceToListConverter<PersonInfoData>))]
        public List<PersonInfoData> PersonInfo { get; set; }
        [JsonConverter(typeof(ForceToListConverter<RequestInfoData>))]
        public List<RequestInfoData> RequestInfo { get; set; }
        [JsonConverter(typeof(ForceToListConverter<ItemData>))]
        public List<ItemData> ItemInfo { get; set; }
        [JsonConverter(typeof(ForceToListConverter<OpportunityInfoData>))]
        public List<OpportunityInfoData> OpportunityInfo { get; set; }
        [JsonConverter(typeof(ForceToListConverter<WorkspaceInfoData>))]
        public List<WorkspaceInfoData> WorkspaceInfo { get; set; }

        public UrlInfoData UrlInfo { get; set; }
        public PollInfoData PollInfo { get; set; }

        public FeedInfoData FeedInfo { get; set; }
    }
}
