using Newtonsoft.Json;

namespace CyveTix.Synergy.DataModels
{
    /// <summary>
    /// Holds five connection strings that Newtonsoft.Json writes and reads under short two-letter
    /// keys instead of the property names.
    /// </summary>
    public class SynergyQR
    {

        /// <summary>
        /// Copies each argument unchanged into its property, with no null or empty checks.
        /// </summary>
        public SynergyQR(string synergyUrl, string username, string clientid, string authority, string waadresource)
        {
            SynergyUrl = synergyUrl;
            Username = username;
            ClientID = clientid;
            Authority = authority;
            WaadResource = waadresource;
        }

        /// <summary>
        /// In JSON this value appears under "su", not "SynergyUrl". Each property below works the
        /// same way, so changing any key changes the JSON format.
        /// </summary>
        [JsonProperty(PropertyName = "su")]
        public string SynergyUrl { get; set; }

        [JsonProperty(PropertyName = "un")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string ClientID { get; set; }

        [JsonProperty(PropertyName = "ay")]
        public string Authority { get; set; }

        [JsonProperty(PropertyName = "wr")]
        public string WaadResource { get; set; }

    }
}
