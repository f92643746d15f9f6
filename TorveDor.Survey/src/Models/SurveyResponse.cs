/*
 * Holds one stored answer: the response, header and question it belongs to, the answer as text,
 * whole number or amount, a remark and a score.
 */
using System;

namespace TorveDor.Survey.Models
{
    /// <summary>
    /// The stored answer to a survey question.
    /// </summary>
    public class SurveyResponse
    {
        public Guid? SurveyResponseID { get; set; }
        public string SurveyHeaderID { get; set; }
        public Guid? SurveyQuestionGUID { get; set; }
        public string AnswerText { get; set; }
        public int? AnswerNumber { get; set; }
        public float? AnswerAmount { get; set; }
        public string AdditionalRemarks { get; set; }
        public double? Score { get; set; }
    }
}
