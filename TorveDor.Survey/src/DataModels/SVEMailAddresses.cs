/*
 * Deserializes with Json.NET, then fills FullNames and EmailAddresses from the "results" array
 * nested under each same-named property captured as extension data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;

namespace TorveDor.Survey.DataModels
{
    public class SVEMailAddresses
    {
        public SVEMailAddresses()
        {
            _additionalData = new Dictionary<string, JToken>();
        }

        [JsonIgnore]
        public List<string> FullNames { get; set; }

        [JsonIgnore]
        public List<string> EmailAddresses { get; set; }

        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData;
        
        /// <summary>
        /// Both names must be present as objects in the payload, since the dictionary indexer
        /// throws KeyNotFoundException for a missing key.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            FullNames = GetLevelDeeper("FullNames");
            EmailAddresses = GetLevelDeeper("EmailAddresses");
        }

        private List<string> GetLevelDeeper(string name)
        {
            // For {"EmailAddresses":{"results":["a@x","b@x"]}} this yields a two-item list.
            return ((JObject)_additionalData[name]).SelectToken("results").ToObject<List<string>>();
        }
    }
}
