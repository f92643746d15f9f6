/*
 * Row of a request list that joins request identity, type, status, action, account, amount and
 * workflow details in one flat object. The dates, Amount and both actor ids are nullable, so
 * missing values stay null instead of becoming zero or DateTime.MinValue.
 */
using System;

namespace TorveDor.Request.DataModels
{
    public class RequestListItemData
    {
        public int RequestType { get; set; }

        public int Action { get; set; }

        public bool PrepareDownloadPicture { get; set; }

        public bool IsSalesForecast { get; set; }

        public bool IsRead { get; set; }

        public bool IsAppointment { get; set; }

        public string ActionDescription { get; set; }

        public string OpportunityID { get; set; }

        public string RequestTypeDescription { get; set; }

        public string AccountID { get; set; }

        public DateTime? StartDate { get; set; }

        public int? LastActorID { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string MessageIDPicture { get; set; }

        public string Description { get; set; }

        public int PersonID { get; set; }

        /// <summary>
        /// ID and TaskID are Guids and stay Guid.Empty when not filled, while OpportunityID and
        /// AccountID are plain strings.
        /// </summary>
        public Guid ID { get; set; }

        public string AccountName { get; set; }

        public bool IsSalesCycleProcessRelated { get; set; }

        public DateTime? EndDate { get; set; }

        public string SalesCycleProcessRelatedMode { get; set; }

        public string StatusTypeDescription { get; set; }

        public int? CurrentActorId { get; set; }

        public string StatusDescription { get; set; }

        /// <summary>
        /// Status is the numeric code; StatusDescription and StatusTypeDescription hold its text
        /// forms.
        /// </summary>
        public int Status { get; set; }

        public string CurrencyCode { get; set; }

        public double? Amount { get; set; }

        public string ProjectDescription { get; set; }

        public int WorkflowCount { get; set; }

        public Guid TaskID { get; set; }

    }
}
