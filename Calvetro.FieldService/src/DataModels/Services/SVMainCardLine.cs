/*
 * Flat line record for a main card, holding item, quantity, pricing, planning, serial number and
 * time data. Unlike the job detail record, PlanningID here is a Guid, Item is a nullable Guid, and
 * the line reference is named LineReferenceID.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVMainCardLine
    {
        public SVMainCardLine()
        {
        }

        public Guid ID { get; set; }

        public string Description { get; set; }

        public bool IsFractionAllowedItem { get; set; }

        public string ItemCode { get; set; }

        public string ItemUnit { get; set; }

        public double Quantity { get; set; }

        public Guid PlanningID { get; set; }

        public string EntryType { get; set; }

        public bool IsSerialNumberItem { get; set; }

        public DateTime Syscreated { get; set; }

        /// <summary>
        /// Nullable, so a missing value is different from false.
        /// </summary>
        public bool? IsTextItem { get; set; }

        public string LongDescription { get; set; }

        public double Amount { get; set; }

        public double? UnitPrice { get; set; }

        public Guid? LineReferenceID { get; set; }

        /// <summary>
        /// State is a raw integer, separate from any Status enum value.
        /// </summary>
        public int State { get; set; }

        public string SerialNumber { get; set; }

        public Guid? Item { get; set; }

        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Start and end times are kept as strings, apart from the nullable dates.
        /// </summary>
        public string StartTime { get; set; }

        public DateTime? EndDate { get; set; }

        public string EndTime { get; set; }

        public string WarehouseCode { get; set; }

        public bool NoCharge { get; set; }

        public string PartType { get; set; }

        public double? HoursRequired { get; set; }
    }
}
