/*
 * Describes the payload of a login QR code or configuration file, which DeserializeData parses
 * with Json.NET using the short keys below. DeserializeData picks the login mode from which of
 * ClientID, Authority and WaadResource are non-empty.
 */
using Newtonsoft.Json;

namespace CyveTix.Synergy.ViewModels
{
    public class SynergyQR
    { 
        [JsonProperty(PropertyName ="su")]
        public string SynergyUrl { get; set; }
        [JsonProperty(PropertyName = "un")]
        public string Username { get; set; }
        [JsonProperty(PropertyName = "id")]
        public string ClientID { get; set; }
        [JsonProperty(PropertyName = "ay")]
        public string Authority { get; set; }
        [JsonProperty(PropertyName = "wr")]
        public string WaadResource { get; set; }

        public SynergyQR(string synergyUrl, string username, string clientid, string authority, string waadresource)
        {
            SynergyUrl = synergyUrl;
            Username = username;
            ClientID = clientid;
            Authority = authority;
            WaadResource = waadresource;
        }
    }
}
