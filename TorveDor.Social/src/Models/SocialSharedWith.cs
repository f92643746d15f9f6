namespace TorveDor.Social.Models
{
    /// <summary>
    /// Defines the identities shared within a given social post
    /// </summary>
    public class SocialSharedWith
    {
        public string Identity { get; set; }
        public string Name { get; set; }
        public string IdentityType { get; set; }
        public string ImageSource { get; set; }
    }
}
