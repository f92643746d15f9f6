/*
 * One row of a project's child list as read from the ProjectChildren endpoint;
 * ChildProjectItemFromData keeps only number, description and dates when it turns the row into a
 * ProjectListItem.
 */
using System;

namespace TorveDor.Project.DataModels
{
    public class ChildProjectListData
    {
        public string ParentProject { get; set; }
        public string ParentProjectDescription { get; set; }
        public string ProjectNumber { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string StatusDescription { get; set; }
        public int ProjectManager { get; set; }
        public string ProjectManagerName { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
