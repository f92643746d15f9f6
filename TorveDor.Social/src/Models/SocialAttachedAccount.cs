namespace TorveDor.Social.Models
{
    using TorveDor.Social.Helpers;

    /// <summary>
    /// Social Attached account
    /// </summary>
    public class SocialAttachedAccount : BaseSocialAttachedObject
    {
        /// <summary>
        /// Email Id
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        ///  Account link
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Phone number
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// Title 
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Account type
        /// </summary>
        public string AccountType{ get; set; }

        /// <summary>
        /// Is default image
        /// </summary>
        public bool IsDefaultImage { get; set; }
    }
}
