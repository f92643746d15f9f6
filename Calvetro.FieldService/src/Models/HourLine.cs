/*
 * Hour line on a main card. It adds item, start and end date and time, warranty, required hours
 * and three break flags to MainCardLine.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class HourLine : MainCardLine
    {
        public Guid? ItemId { get; set; }
        public string ItemDescription { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool Warranty { get; set; }
        public DateTime EndDate { get; set; }

        public double HoursRequired { get; set; }

        public bool ZALREZOBreak1Value { get; set; }
        public bool ZALREZOBreak2Value { get; set; }
        public bool ZALREZOBreak3Value { get; set; }

        public HourLine()
        {
        }

        public HourLine(DBHourLine data)
        {
            this.CopyFrom(data);
            // Runs after CopyFrom, so the record's Status cast to the Status enum replaces any
            // status CopyFrom left.
            this.Status = (Status)data.Status;
        }
    }
}
