/*
 * Holds the connection and sign-in details carried by a QR code, mapped to short JSON keys. The
 * constructor sets all five values at once.
 */
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.BaseClasses
{
    public class SynergyQR
    {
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

        /// <summary>
        /// All five parameters are strings, in the order url, username, client id, authority and
        /// resource, so swapping two arguments still compiles without error.
        /// </summary>
        public SynergyQR(string url, string username, string clientid, string authority, string waadresource)
        {
            this.SynergyUrl = url;
            this.Username = username;
            this.ClientID = clientid;
            this.Authority = authority;
            this.WaadResource = waadresource;
        }
    }
}
