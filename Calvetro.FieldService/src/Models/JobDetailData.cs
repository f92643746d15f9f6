/*
 * Copies a job detail record from the service data model into an app-side model that has the same
 * property names, so screens work with a separate object. The constructor is the only way to build
 * one, and it copies every property one to one with no conversion or checks.
 */
using System;
using DataModels = Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
	public class JobDetailData
	{
		/// <summary>
		/// A null argument throws on the first read; the argument is not kept, so setting
		/// properties here never changes the source record.
		/// </summary>
		public JobDetailData(DataModels.Services.SVJobDetailData jd)
		{
			this.JobDetailID = jd.JobDetailID;
			this.Type = jd.Type;
			this.Notes = jd.Notes;
			this.PlanningID = jd.PlanningID;
			this.ResourceID = jd.ResourceID;
			this.ResourceFullName = jd.ResourceFullName;
			this.StartDate = jd.StartDate;
			this.EndDate = jd.EndDate;
			this.Signed = jd.Signed;
			this.ActualRealisation = jd.ActualRealisation;
			this.ReadOnly = jd.ReadOnly;
			this.LineReference = jd.LineReference;
            this.ItemCode = jd.ItemCode;
            this.EntryType = jd.EntryType;
            this.SysCreated = jd.SysCreated;
            this.IsTextItem = jd.IsTextItem;
            this.LongDescription = jd.LongDescription;
            this.Amount = jd.Amount;
            this.UnitPrice = jd.UnitPrice;
            this.Item = jd.Item;
            this.HoursRequired = jd.HoursRequired;
            this.NoCharge = jd.NoCharge;
            this.WarehouseCode = jd.WarehouseCode;
            this.SerialNumber = jd.SerialNumber;
            this.PartType = jd.PartType;
            this.Quantity = jd.Quantity;
            this.SerialCode = jd.SerialCode;
            this.ItemDescription = jd.ItemDescription;
            this.IsFractionAllowedItem = jd.IsFractionAllowedItem;
            this.PackageDescription = jd.PackageDescription;
            this.IsSerialNumberItem = jd.IsSerialNumberItem;
		}

		public Guid JobDetailID { get; set; }
		public string Type { get; set; }
		public string Notes { get; set; }
		public Guid PlanningID { get; set; }
		public int ResourceID { get; set; }
		public string ResourceFullName { get; set; }
		/// <summary>
		/// Start and end dates are nullable, so a line may have no dates, and nothing here checks
		/// that end comes after start.
		/// </summary>
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public bool Signed { get; set; }
		public Boolean ActualRealisation { get; set; }
		public bool ReadOnly { get; set; }
		public string LineReference { get; set; }
        public string ItemCode { get; set; }
        public string EntryType { get; set; }
        public DateTime SysCreated { get; set; }
        public bool IsTextItem { get; set; }
        public string LongDescription { get; set; }
        public double Amount { get; set; }
        public double UnitPrice { get; set; }
        /// <summary>
        /// Item and HoursRequired are nullable and are copied as they are, so a null in the source
        /// stays null here.
        /// </summary>
        public Guid? Item { get; set; }
        public double? HoursRequired { get; set; }
        public bool NoCharge { get; set; }
        public string WarehouseCode { get; set; }
        public string SerialNumber { get; set; }
        public string PartType { get; set; }
        /// <summary>
        /// Quantity and Amount are doubles and can hold fractions; this class does not check them
        /// against IsFractionAllowedItem.
        /// </summary>
        public double Quantity { get; set; }
        public string SerialCode { get; set; }
        public string ItemDescription { get; set; }
        public bool IsFractionAllowedItem { get; set; }
        public string PackageDescription { get; set; }
        public bool IsSerialNumberItem { get; set; }

	}
}
