using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached person
    /// </summary>
    public class SocialAttachedPerson : BaseSocialAttachedObject
    {
        /// <summary>
        /// Social attached person's title
        /// </summary>
        public string PersonTitle { get; set; }

        /// <summary>
        /// Social attached person's link
        /// </summary>
        public string PersonLink { get; set; }

        /// <summary>
        /// Social attached person's image source
        /// </summary>
        public string PersonImgSrc { get; set; }

        /// <summary>
        /// Is default image
        /// </summary>
        public bool IsDefaultImg { get; set; }

        /// <summary>
        /// Social attached person's job title
        /// </summary>
        public string PersonJobTitle { get; set; }

        /// <summary>
        /// Social attached person's division
        /// </summary>
        public string PersonDivision { get; set; }

        /// <summary>
        /// Id of the person
        /// </summary>
        public int PersonId { get; set; }
    }
}
