namespace TorveDor.Account.DataModels.Accounts
{
    /// <summary>
    /// Row of the ExternalReferenceList entity set; the format holds a # where the link goes.
    /// </summary>
    public class ExternalReferenceData
    {
        public string Link { get; set; }
        public string SocialMediaType { get; set; }
        public string SocialMediaTypeDescription { get; set; }
        public string SocialMediaTypeFormat { get; set; }
    }
}
