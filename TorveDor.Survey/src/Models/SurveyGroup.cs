using System.Collections.Generic;

namespace TorveDor.Survey.Models
{
    /// <summary>
    /// A group of questions of a survey (a row of CSSSSurveyGroups), with the questions sorted into it.
    /// </summary>
    public class SurveyGroup
    {
        public string GroupCode { get; set; }
        public string GroupDescription { get; set; }
        public long GroupNumber { get; set; }
        public List<SurveyQuestion> Questions { get; set; } = new List<SurveyQuestion>();
    }
}
