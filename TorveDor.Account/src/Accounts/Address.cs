/*
 * Holds one address as a Type string, a KeepSame flag and eight string-valued AccountProperty
 * fields for three lines, postal code, city, county, country and state. Because each field is an
 * AccountProperty, each one also carries its own BrowserID.
 */
namespace TorveDor.Account.Accounts
{
    public class Address
    {
        public bool KeepSame { get; set; }

        public string Type { get; set; }

        public AccountProperty<string> Line1Field { get; set; }

        public AccountProperty<string> Line2Field { get; set; }

        public AccountProperty<string> Line3Field { get; set; }

        public AccountProperty<string> PostalCodeField { get; set; }

        public AccountProperty<string> CityField { get; set; }

        public AccountProperty<string> CountyField { get; set; }

        public AccountProperty<string> CountryField { get; set; }

        public AccountProperty<string> StateField { get; set; }
    }
}
