namespace TorveDor.Account.Models
{
    /// <summary>
    /// Account near a position, with the address it is located by. Latitude and Longitude are
    /// dot-decimal text, empty until the address has been pinpointed; Index numbers the accounts
    /// on the map from 1, nearest first.
    /// </summary>
    public class NearbyAccount
    {
        public string AccountId { get; set; }
        public string FullName { get; set; }
        public string AccountType { get; set; }
        public string AddressID { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public double Distance { get; set; }
        public int Index { get; set; }
        public bool PinPointingFailed { get; set; }
    }
}
