/*
 * Carries the display fields for an item shared in a post, on top of whatever EntityInfoBase adds.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialItemData : EntityInfoBase
    {
        public string ItemTitle { get; set; }
        public string ItemLink { get; set; }
        public string ItemImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string ItemAssortment { get; set; }
        public string ItemStatus { get; set; }
        public string ItemStatusCss { get; set; }
        public string ItemCreator { get; set; }
        /// <summary>
        /// The creation date is held as text, and nothing here parses or validates it.
        /// </summary>
        public string ItemCreationDate { get; set; }

    }
}
