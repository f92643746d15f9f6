/*
 * Plain data holder for one capacity planning row, with no behaviour: the request's ID, number,
 * description and status, an optional start and end date, the account and project it belongs to,
 * remaining, planned and realized hours, and deliverable, WBS line and activity codes.
 */
using System;
using DryIoc;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;

namespace TorveDor.Request.HourEntry.DataModels
{
    public class CapacityPlanningListItemData
    {
        public Guid RequestID { get; set; }
        public int RequestNumber { get; set; }
        public string Description { get; set; }
        public int Status { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public Guid? AccountID { get; set; }
        public string ProjectID { get; set; }
        public string AccountName { get; set; }
        public string ProjectName { get; set; }
        public float RemainingHours { get; set; }
        public float PlannedHours { get; set; }
        public float RealizedHours { get; set; }
        public string DeliverableCode { get; set; }
        public Guid? WBSLine { get; set; }
        public string Activity { get; set; }
    }
}
