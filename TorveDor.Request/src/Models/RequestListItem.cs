/*
 * Holds a summary of one request for a list: ids, description, status and type, account and
 * project, optional modified, start, end and sort dates, actor ids, an amount with its currency
 * code, a workflow count, and flags for read state, appointments and sales links.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TorveDor.Request.Models
{
    public class RequestListItem
    {
        public Guid RequestId { get; set; }
        public string Description { get; set; }

        public bool IsRead { get; set; }
        public string Status { get; set; }
        public int StatusId { get; set; }
        public string RequestType { get; set; }
        public string AccountName { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? SortDate { get; set; }
        public int LastActorId { get; set; }
        public int OpportunityId { get; set; }
        public int CurrentActorId { get; set; }
        public int StatusIdForRejected { get; set; }
        public string CurrencyCode { get; set; }
        public double Amount { get; set; }
        public string Project { get; set; }
        public bool IsAppointment { get; set; }
        public bool IsSalesForecast { get; set; }
        public bool IsSalesCycleProcessRelated { get; set; }
        public int WorkflowCount { get; set; }
        public Guid TaskID { get; set; }
    }
}
