/*
 * Plain data holder for a user's identity, job, language and time zone details.
 */
namespace CyveTix.DataSources.DataModels.SystemInfo
{
    public class UserInfoData
    {
        public int ResID { get; set; }

        public string FullName { get; set; }

        public string UserName { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// Nullable, so a missing time zone stays distinct from zone 0.
        /// </summary>
        public int? Timezone { get; set; }

        public string TimezoneDescription { get; set; }

        public string JobDescription { get; set; }
    }
}
