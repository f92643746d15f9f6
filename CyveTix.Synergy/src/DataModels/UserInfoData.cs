/*
 * Plain model of user details: resource id, names, language, and an optional timezone number with
 * its description.
 */
namespace CyveTix.Synergy.DataModels
{
    public class UserInfoData
    {
		public int ResID { get; set; }
		public string FullName { get; set; }
		public string UserName { get; set; }
		public string Language { get; set; }
		public int? Timezone { get; set; }
		public string TimezoneDescription { get; set; }
		public string JobDescription { get; set; }
	}
}
