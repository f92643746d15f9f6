/*
 * A list of announcements plus an untyped icon value; each entry keeps only its ID and its
 * already-formatted start as strings.
 */
using System.Collections.Generic;
namespace TorveDor.Social.DataModels
{
    public class AnnouncementsData
    {
        public object IconID { get; set; }
        public IList<AnnouncementData> Announcements { get; set; }
    }

    public class AnnouncementData
    {
        public string FormattedEffectiveStart { get; set; }
        public string Id { get; set; }
    }
}
