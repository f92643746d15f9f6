/*
 * Data contract for a term, made of an identifier and a description.
 */
using System.Runtime.Serialization;

namespace CyveTix.DataSources.DataModels.SystemInfo
{
    [DataContract]
    public class TermData
    {
        /// <summary>
        /// Serialized under the key ID, not Id.
        /// </summary>
        [DataMember(Name = "ID")]
        public string Id { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
