using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached item
    /// </summary>
    public class SocialAttachedItem : BaseSocialAttachedObject
    {
        /// <summary>
        /// Title of the item title
        /// </summary>
        public string ItemTitle { get; set; }

        /// <summary>
        /// Item links
        /// </summary>
        public string ItemLink { get; set; }

        /// <summary>
        /// Item image source
        /// </summary>
        public string ItemImgSrc { get; set; }

        /// <summary>
        /// Is Defualt image
        /// </summary>
        public bool IsDefaultImg { get; set; }

        /// <summary>
        /// Item assortment
        /// </summary>
        public string ItemAssortment { get; set; }

        /// <summary>
        /// Item status
        /// </summary>
        public string ItemStatus { get; set; }

        /// <summary>
        /// Item status CSS
        /// </summary>
        public string ItemStatusCss { get; set; }

        /// <summary>
        /// Item creator
        /// </summary>
        public string ItemCreator { get; set; }

        /// <summary>
        /// Item creation date
        /// </summary>
        public string ItemCreationDate { get; set; }
    }
}
