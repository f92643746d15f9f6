/*
 * One identity in a shared-with or like list, with display name, link, image and status.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialSharedWithListData
    {
        public string IdentityID { get; set; }
        public string Name { get; set; }
        public string RefLink { get; set; }
        public string ImageSource { get; set; }
        public string ImageClass { get; set; }
        /// <summary>
        /// IdentityType is a string here but an int in SocialIdentityData, so moving values between
        /// them needs a conversion.
        /// </summary>
        public string IdentityType { get; set; }
        public string Status { get; set; }
        public string DefaultImage { get; set; }
        public string IdentityKey { get; set; }
    }
}
