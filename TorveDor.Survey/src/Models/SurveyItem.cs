using System;

namespace TorveDor.Survey.Models
{
    /// <summary>
    /// A survey header with the request it belongs to.
    /// </summary>
    public class SurveyItem
    {
        public string SurveyID { get; set; }
        public string AcoountName { get; set; }
        public string SurveyDescription { get; set; }
        public Guid RequestID { get; set; }
    }
}
