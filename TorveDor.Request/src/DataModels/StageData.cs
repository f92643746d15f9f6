/*
 * One workflow stage: its name and caption, role and role level with their captions, and three
 * actor lists for persons, role members and remarks. It also records who rejected the stage and
 * when, with RejectedOn kept as a string.
 */
using CyveTix.DataSources.DataModels;

namespace TorveDor.Request.DataModels
{
    public class StageData
    {
        public int Role { get; set; }

        public ResultsList<ActorData> PersonActors { get; set; }

        public string Caption { get; set; }

        public ResultsList<ActorData> RoleActors { get; set; }

        public int RoleLevel { get; set; }

        public ResultsList<ActorData> PersonRemarked { get; set; }

        public ActorData RejectedBy { get; set; }

        public string Name { get; set; }

        public string RoleCaption { get; set; }

        public string RoleLevelCaption { get; set; }

        public string RejectedOn { get; set; }
    }
}
