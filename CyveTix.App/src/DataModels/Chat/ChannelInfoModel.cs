/*
 * Plain data classes that have only auto-properties and no behavior. They hold member lists, poll
 * details, and display cards for items, opportunities, requests, projects, workspaces, people and
 * URLs. Several card classes derive from EntityInfoBase, while the member, poll and URL classes
 * stand alone. Dates, links, images and statuses are all kept as preformatted strings, so no
 * parsing or validation happens here.
 */
using System;
using System.Collections.Generic;

namespace CyveTix.App.DataModels.Chat
{
    /// <summary>
    /// IdentityID is the only typed key, and every other field is display text.
    /// </summary>
    public class MemberInfoData
    {
        public Guid IdentityID { get; set; }
        public string Name { get; set; }
        public string RefLink { get; set; }
        public string ImageSource { get; set; }
        public string ImageClass { get; set; }
        public string IdentityType { get; set; }
        public string Status { get; set; }
        public string DefaultImage { get; set; }
        public string IdentityKey { get; set; }
    }

    /// <summary>
    /// Combines one member's identity with its owner and manager flags, and nothing prevents both
    /// flags from being set at once.
    /// </summary>
    public class MemberData
    {
        public Boolean IsOwner { get; set; }
        public Boolean IsManager { get; set; }
        public MemberInfoData MemberInfo { get; set; }
    }

    /// <summary>
    /// MembersList is not initialized, so it stays null until it is assigned, and an unset
    /// SocialIdentity or GroupId defaults to Guid.Empty.
    /// </summary>
    public class MemberListData
    {
        public List<MemberData> MembersList { get; set; }
        public string MemberCaption { get; set; }
        public Guid SocialIdentity { get; set; }
        public Guid GroupId { get; set; }
        public Boolean GroupAdmin { get; set; }
        public Boolean GroupOwner { get; set; }
    }

    /// <summary>
    /// PollType and PollStatus are plain ints, and this class defines no mapping for their values.
    /// </summary>
    public class PollInfoData
    {
        public string PollID { get; set; }
        public string PollQuestion { get; set; }
        public string PollPictureUrl { get; set; }
        public string PollVoteChart { get; set; }
        public int PollType { get; set; }
        /// <summary>
        /// Holds answers as string pairs and stays null until assigned.
        /// </summary>
        public Dictionary<string, string> PollAnsWers { get; set; }
        public int PollStatus { get; set; }
        public Boolean IsVoted { get; set; }
        public int PollVoteCount { get; set; }
        public string PollExpiryCaption { get; set; }
        public string PollRunningExpiryCaption { get; set; }
        public string PollMaxRangeLabel { get; set; }
        public string PollMinRangeLabel { get; set; }
        public string VoteCloseImageSource { get; set; }
        public string VoteCloseMessage { get; set; }
    }

    /// <summary>
    /// ItemCreationDate is a string, so sorting it compares text rather than time.
    /// </summary>
    public class ItemData : EntityInfoBase
    {
        public string ItemTitle { get; set; }
        public string ItemLink { get; set; }
        public string ItemImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        /// <summary>
        /// IsDefaultImg sits beside the image source as a separate flag that is not derived from
        /// it.
        /// </summary>
        public string ItemAssortment { get; set; }
        public string ItemStatus { get; set; }
        public string ItemStatusCss { get; set; }
        public string ItemCreator { get; set; }
        public string ItemCreationDate { get; set; }
    }

    /// <summary>
    /// The Caption properties carry label text, kept apart from the values they label.
    /// </summary>
    public class OpportunityInfoData : EntityInfoBase
    {
        public string OppTitle { get; set; }
        public string OppDesc { get; set; }
        public string OppCode { get; set; }
        public string OppImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string OppOwner { get; set; }
        public string OppAcct { get; set; }
        public string OppDeal { get; set; }
        public string OppLink { get; set; }
        public string OppDealCss { get; set; }
        public string OppOwnerCaption { get; set; }
        public string OppDealCaption { get; set; }

    }

    /// <summary>
    /// RequestStatusCaption and RequestByCaption carry labels, while RequestStatus and
    /// RequestCreator carry the values.
    /// </summary>
    public class RequestInfoData : EntityInfoBase
    {
        public string RequestTitle { get; set; }
        public string RequestLink { get; set; }
        public string RequestImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string RequestType { get; set; }
        public string RequestStatus { get; set; }
        public string RequestStatusCss { get; set; }
        public string RequestCreator { get; set; }
        public string RequestStatusCaption { get; set; }
        public string RequestByCaption { get; set; }
    }

    public class ProjectInfoData : EntityInfoBase
    {
        public string ProjectTitle { get; set; }
        public string ProjectLink { get; set; }
        public string ProjectImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string ProjectManager { get; set; }
        public string ProjectStatus { get; set; }
    }

    /// <summary>
    /// Unlike the other card classes here, this one has no IsDefaultImg flag.
    /// </summary>
    public class WorkspaceInfoData : EntityInfoBase
    {
        public string WorkspaceTitle { get; set; }
        public string WorkspaceLink { get; set; }
        public string WorkspaceImgSrc { get; set; }
        public string WorkspaceDesc { get; set; }
    }

    /// <summary>
    /// Same layout as the other person-like cards: title, link, image, a default-image flag and two
    /// descriptive fields.
    /// </summary>
    public class PersonInfoData : EntityInfoBase
    {
        public string PersonTitle { get; set; }
        public string PersonLink { get; set; }
        public string PersonImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string PersonJobTitle { get; set; }
        public string PersonDivision { get; set; }
    }

    /// <summary>
    /// Does not derive from EntityInfoBase, and every field, including the video, is a string.
    /// </summary>
    public class UrlInfoData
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
