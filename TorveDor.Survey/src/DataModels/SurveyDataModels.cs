/*
 * Declares the plain data shapes that the survey repository exchanges: one class per table or
 * entity set it reads, plus the payload of the response action and the empty answer of the delete
 * action. They hold no logic. Several of them carry the same data under different types: the
 * survey header ID, for one, is an int? on SurveyHeaderData but a string everywhere else.
 */
using System;

namespace TorveDor.Survey.DataModels
{
    /// <summary>A row of CSSSSurveyHeader.</summary>
    public class SurveyHeaderData
    {
        public int? ID { get; set; }
        public string CSSSSurvey { get; set; }
        /// <summary>
        /// Non-nullable, so it stays Guid.Empty when never set.
        /// </summary>
        public Guid CSSSRequest { get; set; }
        public int? CSSSConductedBy { get; set; }
        public DateTime? CSSSStartDate { get; set; }
        public DateTime? CSSSCompleteDate { get; set; }
        public string CSSSAdditionalremark { get; set; }
        /// <summary>
        /// Scores are double? throughout, while answer amounts are float?, the same split that
        /// SurveyQuestion uses for Score and AnswerAmount.
        /// </summary>
        public double? CSSSTotalScore { get; set; }
    }

    /// <summary>A row of CSSSSurveyResponses.</summary>
    public class SurveyResponseData
    {
        public Guid? ID { get; set; }
        public string CSSSSurveyHeaderID { get; set; }
        public Guid? CSSSSurveyQuestion { get; set; }
        public string CSSSAnswerText { get; set; }
        public int? CSSSAnswerNumber { get; set; }
        public float? CSSSAnswerAmount { get; set; }
        public string CSSSAdditionalRemark { get; set; }
        /// <summary>
        /// A string here, while SurveyQuestion.AnswerAttachmentsID is a Guid?; SurveyAnswerData has
        /// no attachments field at all.
        /// </summary>
        public string CSSSAttachmentsID { get; set; }
        public double? CSSSScore { get; set; }
    }

    /// <summary>The answer that the response action stores, and the ID it answers with.</summary>
    public class SurveyAnswerData
    {
        /// <summary>
        /// Carries the fields of SurveyResponseData without the CSSS prefix, apart from the
        /// attachments ID.
        /// </summary>
        public Guid? ID { get; set; }
        public string SurveyHeaderID { get; set; }
        public Guid? SurveyQuestion { get; set; }
        public string AnswerText { get; set; }
        public int? AnswerNumber { get; set; }
        public float? AnswerAmount { get; set; }
        public string AdditionalRemark { get; set; }
        public double? Score { get; set; }
    }

    /// <summary>A row of CSSSSurveyRequests as the plain survey list reads it.</summary>
    public class SurveyListItemData
    {
        /// <summary>
        /// ID and RequestID are non-nullable, so unset values read as 0 and Guid.Empty.
        /// </summary>
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid RequestID { get; set; }
    }

    /// <summary>A row of CSSSSurveyRequests with the columns the survey list selects.</summary>
    public class SurveyData
    {
        public string SurveyHeaderID { get; set; }
        public string SurveyDescription { get; set; }
        public string RequestDescription { get; set; }
        public Guid RequestID { get; set; }
        public int RequestNumber { get; set; }
        public string AccountCode { get; set; }
        public string AccountName { get; set; }
        public string AccountAddress { get; set; }
        public string AccountZip { get; set; }
        public string AccountCity { get; set; }
        public string ProjectNumber { get; set; }
        public string ProjectDescription { get; set; }
        /// <summary>
        /// Dates are plain strings here and in SurveyListItem, unlike the DateTime? columns of
        /// SurveyHeaderData.
        /// </summary>
        public string SurveyStartdate { get; set; }
        public string SurveyCompletedate { get; set; }
        public bool SurveyStarted { get; set; }
        /// <summary>
        /// Two sets of four string columns, the Use columns and the values, numbered 1 to 4 like
        /// the int slots of SurveyFreeFieldsData.
        /// </summary>
        public string UseSurveyFreeField1 { get; set; }
        public string UseSurveyFreeField2 { get; set; }
        public string UseSurveyFreeField3 { get; set; }
        public string UseSurveyFreeField4 { get; set; }
        public string SurveyFreeField1 { get; set; }
        public string SurveyFreeField2 { get; set; }
        public string SurveyFreeField3 { get; set; }
        public string SurveyFreeField4 { get; set; }
    }

    /// <summary>A row of CSSSSurveyRequests read for one request.</summary>
    public class SurveyRequestData
    {
        /// <summary>
        /// Matches Models.SurveyRequest property for property, in both name and type.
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
        public string SurveyStartDate { get; set; }
        public bool SurveyStarted { get; set; }
        public bool SurveyTypeEnterHours { get; set; }
        public int NumberQuestions { get; set; }
    }

    /// <summary>A row of CSSSSurveyTypes.</summary>
    public class SurveyTypeData
    {
        public string typeCode { get; set; }
        public string typeDescription { get; set; }
        public bool typeEnterHours { get; set; }
    }

    /// <summary>The free-field numbers that the survey list shows; 0 is an unused slot.</summary>
    public class SurveyFreeFieldsData
    {
        public int SurveyFreeField1 { get; set; }
        public int SurveyFreeField2 { get; set; }
        public int SurveyFreeField3 { get; set; }
        public int SurveyFreeField4 { get; set; }
    }

    /// <summary>A row of the Item entity set.</summary>
    public class ItemData
    {
        public string ItemCode { get; set; }
        public string CountrySpecificDescription { get; set; }
    }

    /// <summary>The answer of the attachment delete action, which the repository ignores.</summary>
    public class DeletedAttachment
    {
    }
}
