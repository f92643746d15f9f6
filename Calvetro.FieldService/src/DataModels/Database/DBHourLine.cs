/*
 * Local SQLite row for one hour line of a job, built from three sources: an HourLine model, a
 * main-card line paired with optional job detail data, or a job detail entry from a job header.
 * The service-built paths turn missing dates into DateTime.MinValue and fill blank time strings
 * from the matching date. They then convert those strings to DateTime values. A line counts as a
 * main line when it has no reference or references itself. The three ZALREZOBreak flags start
 * false on both service-built paths.
 */
using CyveTix.App.Helpers;
using SQLite;
using System;
using Calvetro.FieldService.DataModels.Services;
using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.DataModels.Database
{
    public class DBHourLine : DBBase
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid PlanningId { get; set; }
        public Guid? LineReference { get; set; }
        public Guid? ItemId { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool Warranty { get; set; }
        public DateTime EndDate { get; set; }
        public string Description { get; set; }
        public string ItemUnit { get; set; }
        public double Quantity { get; set; }
        public string LongDescription { get; set; }
        public double Amount { get; set; }
        public double? UnitPrice { get; set; }
        /// <summary>
        /// True for a line with no reference or one that references its own Id. Other lines point
        /// at their main line through LineReference.
        /// </summary>
        public bool IsMainLine { get; set; }
        /// <summary>
        /// Holds the int value of HourLine's status enum.
        /// </summary>
        public int Status { get; set; }
        public double HoursRequired { get; set; }
        public string JobHeader { get; set; }

        public bool ZALREZOBreak1Value { get; set; }
        public bool ZALREZOBreak2Value { get; set; }
        public bool ZALREZOBreak3Value { get; set; }

        public DBHourLine() { }

        /// <summary>
        /// Status is assigned after CopyFrom so the enum lands in this int column as its integer
        /// value.
        /// </summary>
        public DBHourLine(HourLine hourLine)
        {
            Extensions.CopyFrom(this, hourLine);
            Status = (int)hourLine.Status;
        }

        public DBHourLine(SVMainCardLine mainCardLine, SVJobDetail jobDetailData, string jobHeader)
        {
            // Set the common properties
            Id = mainCardLine.ID;
            Description = mainCardLine.Description;
            LongDescription = mainCardLine.LongDescription;
            ItemCode = mainCardLine.ItemCode;
            ItemUnit = mainCardLine.ItemUnit;
            Quantity = mainCardLine.Quantity;
            Amount = mainCardLine.Amount;
            // Example: ID A with LineReferenceID null or A is a main line; with LineReferenceID B
            // it is a child of B.
            IsMainLine = (mainCardLine.LineReferenceID == null) || (mainCardLine.ID.Equals(mainCardLine.LineReferenceID));

            // if you get a joblist, the mainCardLine is actually a jobdetaildata object. loaded into the mainCardLine type.
            // this is done since both objecttypes use alot of the same data. 
            if (jobDetailData != null)
            {
                ItemId = jobDetailData.Item;
                // A null date becomes DateTime.MinValue, since these DateTime columns cannot hold
                // null.
                StartDate = jobDetailData.StartDate != null ? (DateTime)jobDetailData.StartDate : DateTime.MinValue;
                EndDate = jobDetailData.EndDate != null ? (DateTime)jobDetailData.EndDate : DateTime.MinValue;
                // Blank times are filled from the date and written back into jobDetailData itself,
                // so this constructor changes the caller's object.
                if (string.IsNullOrEmpty(jobDetailData.StartTime))
                {
                    jobDetailData.StartTime = DateHelper.TimeOnlyFromDate(jobDetailData.StartDate);
                }

                if (string.IsNullOrEmpty(jobDetailData.EndTime))
                {
                    jobDetailData.EndTime = DateHelper.TimeOnlyFromDate(jobDetailData.EndDate);
                }


                // This branch converts times through DateHelper, while the other two paths parse
                // fixed formats.
                StartTime = DateHelper.DateTimeFromTimeString(jobDetailData.StartTime);
                EndTime = DateHelper.DateTimeFromTimeString(jobDetailData.EndTime);
                Warranty = jobDetailData.NoCharge;
                HoursRequired = jobDetailData.HoursRequired != null ? (double)jobDetailData.HoursRequired : 0;
                ItemDescription = jobDetailData.ItemDescription;
                // A reference on the main-card line wins; the job detail's reference is used only
                // when that one is null.
                LineReference = mainCardLine.LineReferenceID != null ? mainCardLine.LineReferenceID : jobDetailData.LineReference;
            }
            // if you get get a QuotationAndInvoice, the mainCardLine is a normal line.
            else
            {
                ItemId = mainCardLine.Item;
                StartDate = mainCardLine.StartDate != null ? (DateTime)mainCardLine.StartDate : DateTime.MinValue;
                EndDate = mainCardLine.EndDate != null ? (DateTime)mainCardLine.EndDate : DateTime.MinValue;
                if (string.IsNullOrEmpty(mainCardLine.StartTime))
                {
                    mainCardLine.StartTime = DateHelper.TimeOnlyFromDate(mainCardLine.StartDate);
                }

                if (string.IsNullOrEmpty(mainCardLine.EndTime))
                {
                    mainCardLine.EndTime = DateHelper.TimeOnlyFromDate(mainCardLine.EndDate);
                }

                // Parsed as HH:mm:ss with the current culture. The string has no date part, so a
                // match gets today's date: "14:30:00" gives today at 14:30, while "14:30" fails
                // and leaves DateTime.MinValue.
                DateTime.TryParseExact(mainCardLine.StartTime, "HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out DateTime timeStart);
                StartTime = timeStart;
                DateTime.TryParseExact(mainCardLine.EndTime, "HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out DateTime timeEnd);
                EndTime = timeEnd;
                Warranty = mainCardLine.NoCharge;
                HoursRequired = mainCardLine.HoursRequired != null ? (double)mainCardLine.HoursRequired : 0;
                ItemDescription = mainCardLine.Description;
                LineReference = mainCardLine.LineReferenceID;
            }

            JobHeader = jobHeader;
            ItemCode = mainCardLine.ItemCode;
            PlanningId = mainCardLine.PlanningID;
            // The break flags are not read from the service data and always start false.
            ZALREZOBreak1Value = false;
            ZALREZOBreak2Value = false;
            ZALREZOBreak3Value = false;
        }

        // for a new object, the data is from the 'JobDetails' section within the jobhead. that data object is this one.
        public DBHourLine(SVJobDetailData jobdetailLine, string jobHeader)
        {
            // ItemDescription feeds both Description and ItemDescription, and PackageDescription
            // becomes ItemUnit.
            Id = jobdetailLine.JobDetailID;
            Description = jobdetailLine.ItemDescription;
            LongDescription = jobdetailLine.LongDescription;
            ItemCode = jobdetailLine.ItemCode;
            ItemUnit = jobdetailLine.PackageDescription;
            Quantity = jobdetailLine.Quantity;
            Amount = jobdetailLine.Amount;
            // LineReference is a string here. Null means a main line, and so does a value that
            // parses to this JobDetailID. Anything else, including an empty or unparsable string,
            // does not.
            IsMainLine = (jobdetailLine.LineReference == null) || (Guid.TryParse(jobdetailLine.LineReference, out Guid ownReference) && jobdetailLine.JobDetailID.Equals(ownReference));
            ItemId = jobdetailLine.Item;
            StartDate = jobdetailLine.StartDate != null ? (DateTime)jobdetailLine.StartDate : DateTime.MinValue;
            EndDate = jobdetailLine.EndDate != null ? (DateTime)jobdetailLine.EndDate : DateTime.MinValue;
            // As in the other path, blank times are derived from the dates and written back into
            // jobdetailLine.
            if (string.IsNullOrEmpty(jobdetailLine.StartTime))
            {
                jobdetailLine.StartTime = DateHelper.TimeOnlyFromDate(jobdetailLine.StartDate);
            }

            if (string.IsNullOrEmpty(jobdetailLine.EndTime))
            {
                jobdetailLine.EndTime = DateHelper.TimeOnlyFromDate(jobdetailLine.EndDate);
            }

            // The format is HH:mm only, so "08:15" parses to today at 08:15, while "08:15:00"
            // fails and leaves DateTime.MinValue.
            DateTime.TryParseExact(jobdetailLine.StartTime, "HH:mm", null, System.Globalization.DateTimeStyles.None, out DateTime timeStart);
            StartTime = timeStart;
            DateTime.TryParseExact(jobdetailLine.EndTime, "HH:mm", null, System.Globalization.DateTimeStyles.None, out DateTime timeEnd);
            EndTime = timeEnd;
            Warranty = jobdetailLine.NoCharge;
            HoursRequired = jobdetailLine.HoursRequired != null ? (double)jobdetailLine.HoursRequired : 0;
            ItemDescription = jobdetailLine.ItemDescription;
            // An unparsable reference leaves LineReference null even though IsMainLine came out
            // false above.
            if (Guid.TryParse(jobdetailLine.LineReference, out Guid lineReference))
            {
                LineReference = lineReference;
            }

            // UnitPrice and Status are not set on this path and keep their defaults, null and 0.
            JobHeader = jobHeader;
            ItemCode = jobdetailLine.ItemCode;
            PlanningId = jobdetailLine.PlanningID;
            ZALREZOBreak1Value = false;
            ZALREZOBreak2Value = false;
            ZALREZOBreak3Value = false;
        }
    }
}
