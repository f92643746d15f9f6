/*
 * One row of a project list, shared by the child, search and personal project queries in
 * ProjectRepository.
 */
using System;

namespace TorveDor.Project.Models
{
    public class ProjectListItem
    {
        public string ProjectNumber { get; set; }
        public string ProjectDescription { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Status { get; set; }
    }
}
