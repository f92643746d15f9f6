/*
 * Display data for one identity: name, link, image source and class, a default image, a status,
 * and identity ID, key and type, all kept as strings.
 */
namespace TorveDor.Social.DataModels
{
    public class MemberInfoData
    {
        public string IdentityID { get; set; }
        public string Name { get; set; }
        public string RefLink { get; set; }
        public string ImageSource { get; set; }
        public string ImageClass { get; set; }
        public string IdentityType { get; set; }
        public string Status { get; set; }
        public string DefaultImage { get; set; }
        public string IdentityKey { get; set; }
    }
}
