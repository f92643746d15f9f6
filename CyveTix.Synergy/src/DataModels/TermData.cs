/*
 * Data-contract term model in which Id maps to the member named ID.
 */
using System.Runtime.Serialization;

namespace CyveTix.Synergy.DataModels
{
	[DataContract]
	public class TermData
    {
		[DataMember(Name = "ID")]
		public string Id { get; set; }
		[DataMember]
		public string Description { get; set; }
	}
}
