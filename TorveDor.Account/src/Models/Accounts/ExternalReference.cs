namespace TorveDor.Account.Models.Accounts
{
    /// <summary>
    /// Social media link of an account or contact. SocialMediaTypeURL is the type's format with
    /// the link filled in, or null when either is empty.
    /// </summary>
    public class ExternalReference
    {
        public string Link { get; set; }
        public string SocialMediaType { get; set; }
        public string SocialMediaTypeDescription { get; set; }
        public string SocialMediaTypeFormat { get; set; }
        public string SocialMediaTypeURL { get; set; }
    }
}
