/*
 * Holds one Project record as the Project entity endpoint returns it. GetProject reads a single
 * record into it and ProjectItemFromData copies a subset into a ProjectItem. SearchProject asks
 * only for ProjectNumber, Description, StartDate and EndDate and maps those four into a
 * ProjectListItem. Most fields are nullable, so an absent value stays null; StartDate,
 * CompanyCode, Creator, Modifier and VisibleMember are not. The free field groups for dates,
 * numbers, text and yes/no flags each have five matching slots.
 */
using System;

namespace TorveDor.Project.DataModels
{
    public class ProjectData
    {
        public bool? BackFlushing { get; set; }
        public string CompressionSo { get; set; }
        public string WipMethod { get; set; }
        public string ProjectCostCenter { get; set; }
        public string ProjectCostCenterName { get; set; }
        public string ProjectCostUnit { get; set; }
        public string ProjectCostUnitName { get; set; }
        /// <summary>
        /// Passed to ProjectItem.CustomerCode unchanged, so a project without a customer keeps null
        /// there rather than zero.
        /// </summary>
        public int? CustomerCode { get; set; }
        public string CustomerCountry { get; set; }
        public Guid? CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string CustomerStatus { get; set; }
        public string CustomerType { get; set; }
        public DateTime? DateFreeField1 { get; set; }
        public DateTime? DateFreeField2 { get; set; }
        public DateTime? DateFreeField3 { get; set; }
        public DateTime? DateFreeField4 { get; set; }
        public DateTime? DateFreeField5 { get; set; }
        public string Description { get; set; }
        public int CompanyCode { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// The confirmation, evaluation and proposal documents each come as a nullable Guid plus
        /// creator, created date, HID and subject text.
        /// </summary>
        public string DocumentConfirmationCreator { get; set; }
        public DateTime? DocumentConfirmationCreatedDate { get; set; }
        public string DocumentConfirmationHid { get; set; }
        public Guid? DocumentConfirmation { get; set; }
        public string DocumentConfirmationSubject { get; set; }
        public string DocumentEvaluationCreator { get; set; }
        public DateTime? DocumentEvaluationCreatedDate { get; set; }
        public string DocumentEvaluationHID { get; set; }
        public string DocumentEvaluationSubject { get; set; }
        public Guid? DocumentEvaluation { get; set; }
        public string DocumentProposalCreator { get; set; }
        public DateTime? DocumentProposalCreatedDate { get; set; }
        public string DocumentProposalHID { get; set; }
        public Guid? DocumentProposal { get; set; }
        public string DocumentProposalSubject { get; set; }
        /// <summary>
        /// ProjectItemFromData turns null into false, so ProjectItem.Member cannot tell a missing
        /// flag from a false one.
        /// </summary>
        public bool? Member { get; set; }
        public string MemberCompanyCode { get; set; }
        public string MemberCompanyName { get; set; }
        public string MemberName { get; set; }
        public string MemberJobTitle { get; set; }
        public string ImageFileName { get; set; }
        /// <summary>
        /// EndDate is nullable and StartDate is not; ProjectItem and ProjectListItem take both as
        /// DateTime?, so StartDate always arrives there with a value.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public DateTime StartDate { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public int? JobGroup { get; set; }
        public string JobGroupName { get; set; }
        public bool? LinkHour { get; set; }
        public string Material { get; set; }
        public string Memo { get; set; }
        public string MessageId { get; set; }
        public int Creator { get; set; }
        public double? NumberFreeField1 { get; set; }
        public double? NumberFreeField2 { get; set; }
        public double? NumberFreeField3 { get; set; }
        public double? NumberFreeField4 { get; set; }
        public double? NumberFreeField5 { get; set; }
        public string ParentProject { get; set; }
        /// <summary>
        /// Copied into ProjectItem.ParentProjectDescription under a different name.
        /// </summary>
        public string ParentProjectName { get; set; }
        public long? PercentCompletion { get; set; }
        public bool? PrepareDownload { get; set; }
        public int? Assortment { get; set; }
        public string AssortmentName { get; set; }
        public string ProjectNumber { get; set; }
        /// <summary>
        /// A null manager becomes 0 in ProjectItem.ProjectManager, whose type is a plain int.
        /// </summary>
        public int? ProjectManager { get; set; }
        public int? SecurityLevel { get; set; }
        public string SerialNumber { get; set; }
        public string SerialNumberName { get; set; }
        /// <summary>
        /// ProjectItemFromData copies this one value into both ProjectItem.Status and
        /// ProjectItem.StatusDescription.
        /// </summary>
        public string Status { get; set; }
        public string TextFreeField1 { get; set; }
        public string TextFreeField2 { get; set; }
        public string TextFreeField3 { get; set; }
        public string TextFreeField4 { get; set; }
        public string TextFreeField5 { get; set; }
        public double? TrainingCosts { get; set; }
        public int? TrainingQuantity { get; set; }
        public string Type { get; set; }
        public bool? UseDeliverablesWbs { get; set; }
        public bool VisibleMember { get; set; }
        public string Warehouse { get; set; }
        public string WarehouseName { get; set; }
        public bool? YesNoFreeField1 { get; set; }
        public bool? YesNoFreeField2 { get; set; }
        public bool? YesNoFreeField3 { get; set; }
        public bool? YesNoFreeField4 { get; set; }
        public bool? YesNoFreeField5 { get; set; }
        public string CreatorName { get; set; }
        /// <summary>
        /// CreatedDate is typed as a string, whereas ModifiedDate is a nullable DateTime, so the
        /// two cannot be compared without parsing.
        /// </summary>
        public string CreatedDate { get; set; }
        public int Modifier { get; set; }
        public string ModifierName { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
