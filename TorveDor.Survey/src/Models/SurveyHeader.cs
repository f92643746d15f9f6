using System;

namespace TorveDor.Survey.Models
{
    /// <summary>
    /// The header of a survey that is being conducted for a request.
    /// </summary>
    public class SurveyHeader
    {
        public string SurveyHeaderID { get; set; }
        public Guid RequestID { get; set; }
        public string SurveyCode { get; set; }
        public int? ConductedBy { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? CompletedData { get; set; }
        public string AdditionalRemarks { get; set; }
        public double TotalScore { get; set; }
    }
}
