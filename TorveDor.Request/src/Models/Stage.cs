/*
 * Describes one stage: name, caption, role and role level with their captions, person, role and
 * remarked actor lists, and who rejected it and when. The actor lists are not created here, so
 * they start null.
 */
using System;
using System.Collections.Generic;

namespace TorveDor.Request.Models
{
    public class Stage
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public int Role { get; set; }
        public int RoleLevel { get; set; }
        public string RoleCaption { get; set; }
        public string RoleLevelCaption { get; set; }
        public List<Actor> PersonActors { get; set; }
        public List<Actor> RoleActors { get; set; }
        public List<Actor> RemarkedActors { get; set; }
        public Actor RejectedBy { get; set; }
        public DateTime? RejectedOn { get; set; }
    }
}
