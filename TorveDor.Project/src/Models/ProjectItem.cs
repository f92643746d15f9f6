/*
 * Detail view of one project, built by ProjectItemFromData from a ProjectData record.
 */
using System;

namespace TorveDor.Project.Models
{
    public class ProjectItem
    {
        public string ParentProject { get; set; }
        public string ParentProjectDescription { get; set; }
        public string ProjectNumber { get; set; }
        public string MemberJobTitle { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// GetProject fills Status and StatusDescription with the same status value.
        /// </summary>
        public string Status { get; set; }
        public string StatusDescription { get; set; }
        /// <summary>
        /// Holds 0 when the source record has no project manager.
        /// </summary>
        public int ProjectManager { get; set; }
        public string MemberName { get; set; }
        public string Type { get; set; }
        public string CustomerName { get; set; }
        public int? CustomerCode { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Memo { get; set; }
        public Guid? CustomerID { get; set; }
        public string CustomerCountry { get; set; }
        public string ResourceId { get; set; }
        public string ProjectDescription { get; set; }
        /// <summary>
        /// False both when the record says false and when it carries no value.
        /// </summary>
        public bool Member { get; set; }
    }
}
