/*
 * Gathers everything shown for one job detail on a main card: problem, solution, account, contact,
 * address, configuration and request data, remarks, sign state, and its lines and free fields. The
 * database constructor copies the header record, then builds one mixed Lines list with all hour
 * lines first and all material lines after. It also turns the database free fields into FreeField
 * models.
 */
using System;
using System.Collections.Generic;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;

namespace Calvetro.FieldService.Models
{
    public class MainCard
    {
        public Guid JobDetailID { get; set; }

        public string WarehouseCode { get; set; }

        public string ProblemDescription { get; set; }

        public string ProblemCode { get; set; }

        public string ProblemNote { get; set; }

        public string AccountName { get; set; }

        public string ResourceName { get; set; }

        public string AccountContactName { get; set; }

        public bool AccountIsBlocked { get; set; }

        public string ContactPhone { get; set; }

        public int RequestHID { get; set; }

        public int ResourceID { get; set; }

        public string SolutionNote { get; set; }

        public string SolutionCode { get; set; }

        public string SolutionDescription { get; set; }

        public Guid? ProblemID { get; set; }

        public Guid? SolutionID { get; set; }

        public Guid? AccountContactID { get; set; }

        public bool ActualRealization { get; set; }

        public bool Signed { get; set; }

        public string ActivityTypeDescription { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string City { get; set; }

        public string ConfigurationDescription { get; set; }

        public string ConfigurationHeaderDescription { get; set; }

        public string SerialNumberDescription { get; set; }

        public DateTime EndDate { get; set; }

        public string RequestDescription { get; set; }

        public DateTime StartDate { get; set; }

        public string ZipCode { get; set; }

        public string AccountID { get; set; }

        public string ConfigurationID { get; set; }

        public string ConfigurationLocation { get; set; }

        public string Bedrnr { get; set; }

        public string JobHeaderID { get; set; }

        public string ServiceActivityID { get; set; }

        public string ServiceRemarks { get; set; }

        public string RequestRemarks { get; set; }

        public string JobDetailRemarks { get; set; }

        public string RequestID { get; set; }

        public string ServiceItemID { get; set; }

        public string PlanningID { get; set; }

        public string ConfigurationAddress { get; set; }

        public Guid? ConfigurationAddressID { get; set; }

        public string ConfigurationCity { get; set; }

        public string ConfigurationZip { get; set; }

        public Guid? LineReference { get; set; }

        public bool ReadOnly { get; set; }

        public string ConfigurationHeaderID { get; set; }

        public int RelatedJobsCount { get; set; }

        public string Division { get; set; }

        public Status Status { get; set; }

        /// <summary>
        /// Holds HourLine and MaterialLine objects typed as MainCardLine, so a type check is needed
        /// to reach the fields of either subtype.
        /// </summary>
        public List<MainCardLine> Lines { get; set; }

        public Guid? SignIdentifier { get; set; }

        public List<FreeField> FreeFields { get; set; }

        public MainCard()
        {
        }

        /// <summary>
        /// hourLines and materialLines must not be null, because a foreach over null throws a
        /// NullReferenceException. freeFields may be null and then just leaves FreeFields empty.
        /// </summary>
        public MainCard(DBMainCard data, List<DBHourLine> hourLines, List<DBMaterialLine> materialLines, List<DBFreeField> freeFields)
        {
            this.CopyFrom(data);
            // Status and Division are set after CopyFrom, so their values here replace anything
            // CopyFrom wrote to them.
            this.Status = (Status)data.Status;
            Division = data.Division;

            // Both lists are created before any loop runs, so after this constructor Lines and
            // FreeFields are never null, even when every input list is empty.
            Lines = new List<MainCardLine>();
            FreeFields = new List<FreeField>();

            foreach (DBHourLine line in hourLines)
            {
                // An hour line is a main line when it has no LineReference, or when its
                // LineReference equals its own Id. For example, a line with Id A and no reference
                // is main, and so is one with Id A and reference A. One with Id A and reference B
                // is not.
                var hourLine = new HourLine(line)
                {
                    IsMainLine = line.LineReference.HasValue ? line.Id.Equals(line.LineReference.Value) : true
                };
                Lines.Add(hourLine);
            }
            // Material lines are added after every hour line, so in Lines all hour lines come
            // before any material line. IsMainLine is not set for them here.
            foreach (DBMaterialLine line in materialLines)
            {
                Lines.Add(new MaterialLine(line));
            }

            // Free Fields
            if (freeFields != null) {
                foreach (DBFreeField freeField in freeFields) {
                    FreeFields.Add(new FreeField(freeField));
                }
            }
        }
    }
}
