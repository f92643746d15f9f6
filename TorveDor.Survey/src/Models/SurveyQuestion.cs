/*
 * Holds one survey question, its place in the survey and in its group, and the answer recorded so
 * far, all in one mutable object. AttachmentEditorViewModel, for one, sets AnswerAttachmentsID on
 * it and saves it through the survey repository.
 */
using System;

namespace TorveDor.Survey.Models
{
    /// <summary>
    /// A question of a survey with the answer given to it (a row of CSSSSurveyQuestionList).
    /// </summary>
    public class SurveyQuestion
    {
        public string QuestionCode { get; set; }
        public string QuestionDescription { get; set; }
        public string Question { get; set; }
        public AnswerType AnswerType { get; set; }
        /// <summary>
        /// Nullable, unlike the mandatory flags below, so an unset value stays distinct from false.
        /// </summary>
        public bool? AnswerAddAttachment { get; set; }
        public bool? AnswerAddRemark { get; set; }
        public bool AnswerMandatory { get; set; }
        public bool AnswerAddItemQuantity { get; set; }
        public bool AnswerMandatoryRemark { get; set; }
        public bool AnswerMandatoryAttachment { get; set; }
        public string QuestionChoices { get; set; }
        public string SurveyGroupCode { get; set; }
        public string SurveyGroupDescription { get; set; }
        public string SurveyCode { get; set; }
        public string SurveyDescription { get; set; }
        public long SurveyGroupNr { get; set; }
        public int NumberQuestionsInGroup { get; set; }
        public long SurveyGroupQuestionNr { get; set; }
        public Guid? SurveyRequestID { get; set; }
        public string SurveyHeaderID { get; set; }
        public Guid? SurveyQuestionGUID { get; set; }
        public Guid? SurveyResponseID { get; set; }
        public float? AnswerAmount { get; set; }
        public int? AnswerNumber { get; set; }
        /// <summary>
        /// IsAnswered treats an empty string here as no answer, while an AnswerNumber or
        /// AnswerAmount of 0 counts as answered.
        /// </summary>
        public string AnswerText { get; set; }
        public string AnswerChoice { get; set; }
        /// <summary>
        /// IsAnswered does not look at AnswerValues, AnswerOptions, the remarks or the attachments.
        /// </summary>
        public string AnswerValues { get; set; }
        public string AnswerTextDescription { get; set; }
        public string AnswerOptions { get; set; }
        /// <summary>
        /// Null until the first attachment is uploaded for this question; every attachment of the
        /// question is then filed under this one ID.
        /// </summary>
        public Guid? AnswerAttachmentsID { get; set; }
        public string AnswerAdditionalRemark { get; set; }
        public string AnswerAssortment { get; set; }
        public double? Score { get; set; }
        public bool IsFractionAllowedItem { get; set; }
        public bool QuestionInActive { get; set; }

        /// <summary>
        /// A question counts as answered once any of its answer fields holds a value.
        /// </summary>
        public bool IsAnswered => !string.IsNullOrEmpty(AnswerText) || AnswerNumber != null || AnswerAmount != null || !string.IsNullOrEmpty(AnswerChoice);
    }
}
