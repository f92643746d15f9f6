/*
 * Deserialized with Json.NET. Result binds directly, while the four list properties are ignored by
 * the serializer and filled after deserialization from nested "results" arrays in the extension
 * data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVSignDocumentResult
    {
        public SVSignDocumentResult()
        {
            _additionalData = new Dictionary<string, JToken>();
        }

        [JsonIgnore]
        public List<string> JobDetailIDsOut { get; set; }

        [JsonIgnore]
        public List<string> MessageIDs { get; set; }

        [JsonIgnore]
        public List<string> FullNames { get; set; }

        [JsonIgnore]
        public List<string> EmailAddresses { get; set; }

        public string Result { get; set; }

        /// <summary>
        /// [JsonExtensionData] collects every JSON property without a matching member, which is
        /// where the four list objects land.
        /// </summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData;

        /// <summary>
        /// Runs once Json.NET has finished. Each of the four names must be present as an object,
        /// because the dictionary indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            JobDetailIDsOut = GetLevelDeeper("JobDetailIDsOut");
            MessageIDs = GetLevelDeeper("MessageIDs");
            FullNames = GetLevelDeeper("FullNames");
            EmailAddresses = GetLevelDeeper("EmailAddresses");
        }

        private List<string> GetLevelDeeper(string name)
        {
            // For {"FullNames":{"results":["A","B"]}} this returns a two-item list.
            return ((JObject)_additionalData[name]).SelectToken("results").ToObject<List<string>>();
        }
    }
}
