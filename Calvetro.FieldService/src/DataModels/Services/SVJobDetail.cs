/*
 * Builds the job detail transfer record from card lines. The MainCardLine constructor copies the
 * shared fields and picks the planning ID. The MaterialLine and HourLine constructors chain to it
 * through a cast, then overwrite or add line-specific fields and set EntryType to "P" or "H". The
 * parameterless constructor leaves every member at its default.
 */
using System;
using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVJobDetail
    {
        public SVJobDetail()
        { }

        /// <summary>
        /// Copies the fields common to every line kind and sets Type to "R". HoursRequired takes
        /// the Quantity just assigned, so a quantity of 2.5 gives 2.5 hours required.
        /// </summary>
        public SVJobDetail(MainCardLine hourLine)
        {
            ID = hourLine.Id;
            LongDescription = hourLine.LongDescription;
            ItemCode = hourLine.ItemCode;
            Quantity = hourLine.Quantity;
            Amount = hourLine.Amount;
            UnitPrice = hourLine.UnitPrice;
            LineReference = hourLine.LineReference;
            ItemCode = hourLine.ItemCode;
            Quantity = hourLine.Quantity;
            HoursRequired = Quantity;
            JobHeader = hourLine.JobHeader;
            Type = "R";
            // A line flagged New gets a freshly generated planning ID; any other line keeps its
            // existing PlanningId rendered as a string. Because HasFlag is used, a status that
            // combines New with other flags also counts as new.
            if (hourLine.Status.HasFlag(Status.New))
            {
                PlanningID = Guid.NewGuid().ToString();
            }
            else
            {
                PlanningID = hourLine.PlanningId.ToString();
            }
        }

        /// <summary>
        /// Runs the shared mapping first, then layers on the material fields. Item stays Guid.Empty
        /// when the line has no ItemId.
        /// </summary>
        public SVJobDetail(MaterialLine materialLine) : this((MainCardLine)materialLine)
        {
            if (materialLine.ItemId.HasValue)
                Item = materialLine.ItemId.Value;
            ItemCode = materialLine.ItemCode;
            PartType = materialLine.PartType;
            ItemDescription = materialLine.ItemDescription;
            // SerialNumber ends up null on every path. SerialNumberCode survives only when the
            // code is non-empty and IsSerialNumberItem is not false.
            if (materialLine.SerialNumberCode != null && !string.IsNullOrEmpty(materialLine.SerialNumberCode))
            {
                SerialNumberCode = materialLine.SerialNumberCode;
                SerialNumber = null;
            }
            else
            {
                SerialNumberCode = null;
                SerialNumber = null;
            }
            if (materialLine.IsSerialNumberItem == false)
            {
                SerialNumberCode = null;
                SerialNumber = null;
            }
            EntryType = "P";
            Amount = materialLine.Amount;
            // Replaces the false default with the line's own serial-number flag.
            GotSerialNumberAttribute = materialLine.IsSerialNumberItem;
            WarehouseCode = materialLine.WarehouseCode;
			// Warranty lines are marked NoCharge.
			NoCharge = materialLine.Warranty;
			IsTextItem = materialLine.IsTextItem;
            LongDescription = materialLine.LongDescription;
            UnitPrice = materialLine.UnitPrice;
        }

        /// <summary>
        /// Runs the shared mapping, then adds the hour line's item, dates and times. StartTime and
        /// EndTime become strings through the "HH:mm" pattern, a 24-hour clock, so 2:05 PM is
        /// stored as "14:05".
        /// </summary>
        public SVJobDetail(HourLine hourLine) : this((MainCardLine)hourLine)
        {
            if (hourLine.ItemId.HasValue)
                Item = hourLine.ItemId.Value;
            ItemDescription = hourLine.ItemDescription;
            StartDate = hourLine.StartDate;
            EndDate = hourLine.EndDate;
            StartTime = hourLine.StartTime.ToString("HH:mm");
            EndTime = hourLine.EndTime.ToString("HH:mm");
            NoCharge = hourLine.Warranty;
            EntryType = "H";
        }

        /// <summary>
        /// Members that no constructor assigns, such as Authorized, Notes, Resource, Warehouse and
        /// CostPrice, keep their type defaults.
        /// </summary>
        public Guid ID { get; set; }
        public bool ActualRealization { get; set; }
        public string AddPHAgreement { get; set; }
        public double Amount { get; set; }
        public bool Authorized { get; set; }
        public double? CostPrice { get; set; }
        public double? DiscountPercentage { get; set; }
        public DateTime? EndDate { get; set; }
        public string EndTime { get; set; }
        public string EntryType { get; set; }
        public double? HoursRequired { get; set; }
        public bool InvoiceExported { get; set; }
        public bool IsFractionAllowed { get; set; }
        public Guid Item { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public string JobHeader { get; set; }
        public string PlanningID { get; set; }
        public Guid? LineReference { get; set; }
        public DateTime? Modified { get; set; }
        public bool NoCharge { get; set; }
        public string Notes { get; set; }
        public string PartType { get; set; }
        public double Quantity { get; set; }
        public bool Realized { get; set; }
        public int? Resource { get; set; }
        public string SerialNumber { get; set; }
        public string SerialNumberCode { get; set; }
        public bool Signed { get; set; }
        public DateTime? StartDate { get; set; }
        public string StartTime { get; set; }
        public string Type { get; set; }
        public double? UnitPrice { get; set; }
        public string Warehouse { get; set; }
        public string WarehouseCode { get; set; }
        /// <summary>
        /// Defaults to false rather than null, so hour and base-built details report false; only
        /// the material constructor copies the real flag.
        /// </summary>
        public bool? GotSerialNumberAttribute { get; set; } = false;
        public bool? IsTextItem { get; set; }
        public string LongDescription { get; set; }
    }
}
