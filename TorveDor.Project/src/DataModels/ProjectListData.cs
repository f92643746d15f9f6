/*
 * One ProjectMember row for a resource, read by GetPersonalProjectList and mapped by
 * PersonalProjectItemFromData into a ProjectListItem.
 */
using System;

namespace TorveDor.Project.DataModels
{
    public class ProjectListData
    {
        public string Supplier { get; set; }
        public int CompanyCode { get; set; }
        /// <summary>
        /// Becomes ProjectListItem.StartDate and is the FromDate column that the StartDate sorting
        /// option orders on; UntilDate plays the same part for the end date.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public string ResourceCompanyCountry { get; set; }
        public string ResourceCompanyName { get; set; }
        public string ResourceFullname { get; set; }
        public string ResourceJobtitle { get; set; }
        public Guid MemberId { get; set; }
        public bool IsProjectManager { get; set; }
        public string ProjectDescription { get; set; }
        public string ProjectNumber { get; set; }
        public int ResourceID { get; set; }
        public int Responsible { get; set; }
        public int Security { get; set; }
        public DateTime? UntilDate { get; set; }
        public bool VisibleMember { get; set; }
        public string Status { get; set; }
    }
}
