/*
 * Holds the fixed context of one survey run: its request and resource, the account and contact,
 * the project, the survey code and header, and the number of questions. Its properties match
 * SurveyRequestData one for one, in both name and type.
 */
using System;

namespace TorveDor.Survey.Models
{
    /// <summary>
    /// The request that a survey is conducted for, with its account, project and survey type.
    /// </summary>
    public class SurveyRequest
    {
        /// <summary>
        /// Non-nullable, so a request that was never set reads as Guid.Empty.
        /// </summary>
        public Guid RequestID { get; set; }
        public int RequestNumber { get; set; }
        public int? RequestType { get; set; }
        public string RequestDescription { get; set; }
        public int ResourceID { get; set; }
        public Guid? AccountID { get; set; }
        public string AccountCode { get; set; }
        public string AccountName { get; set; }
        public string AccountAddress { get; set; }
        public string AccountZip { get; set; }
        public string AccountCity { get; set; }
        public string AccountEmail { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string ProjectNumber { get; set; }
        public string ProjectDescription { get; set; }
        public string SurveyCode { get; set; }
        public string SurveyDescription { get; set; }
        public string SurveyHeaderID { get; set; }
        /// <summary>
        /// A string, not a DateTime, like the other survey dates in these models.
        /// </summary>
        public string SurveyStartDate { get; set; }
        public bool SurveyStarted { get; set; }
        public bool SurveyTypeEnterHours { get; set; }
        public int NumberQuestions { get; set; }
    }
}
