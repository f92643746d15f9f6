/*
 * Holds one row of the survey list as display-ready values, with dates kept as strings;
 * SurveyListCellModel reads it without changing it.
 */
using System;
using System.Collections.Generic;

namespace TorveDor.Survey.Models
{
    /// <summary>
    /// A survey request in the survey list.
    /// </summary>
    public class SurveyListItem
    {
        public int Id { get; set; }
        public string SurveyHeaderId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid RequestId { get; set; }
        public int RequestNumber { get; set; }
        public string AccountName { get; set; }
        public string AccountAddress { get; set; }
        public string AccountZipCode { get; set; }
        public string AccountCity { get; set; }
        public string ProjectNumber { get; set; }
        public string ProjectDescription { get; set; }
        public string StartDate { get; set; }
        public string CompletedDate { get; set; }
        public bool SurveyStarted { get; set; }
        /// <summary>
        /// Get-only and created empty, so callers fill it in place; entries 0 to 3 feed the cell's
        /// four free fields, and any further entry is not shown.
        /// </summary>
        public List<string> FreeFields { get; } = new List<string>();
    }
}
