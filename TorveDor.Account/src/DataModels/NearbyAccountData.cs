namespace TorveDor.Account.DataModels
{
    /// <summary>
    /// Row of the AccountLocation and AllAccountLocation entity sets: an account's address with
    /// its coordinates (dot-decimal text, empty when not located yet) and its distance in km.
    /// </summary>
    public class NearbyAccountData
    {
        public string AccountID { get; set; }
        public string FullName { get; set; }
        public string CustomerType { get; set; }
        public string AddressID { get; set; }
        public string Address1 { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public double Distance { get; set; }
    }
}
