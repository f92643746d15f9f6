/*
 * Person entry for a workflow stage, with ActionDate kept as text and a numeric PersonID.
 */
using CyveTix.DataSources.DataModels;

namespace TorveDor.Request.DataModels
{
    public class ActorData
    {
        public string Caption { get; set; }
        public string Name { get; set; }
        public string ActionDate { get; set; }
        public int PersonID { get; set; }
    }
}
