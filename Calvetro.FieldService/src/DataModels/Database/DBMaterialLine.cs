/*
 * Stores one SQLite row per material line on a job, keyed by the line's Guid Id. It can be built
 * from the app's MaterialLine model by property copy, from a server main-card line, or from a
 * server job-detail line. Every line built from server data has IsMainLine false and carries the
 * job header it was given. When job detail data comes with a main-card line, that detail data wins
 * for item, warehouse, serial, warranty and part type. Status is stored as the int value of the
 * model's enum.
 */
using System;
using SQLite;
using Calvetro.FieldService.Models;
using CyveTix;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBMaterialLine : DBBase
	{
		public DBMaterialLine()
		{
		}

		public DBMaterialLine(MaterialLine materialLine)
		{
			this.CopyFrom(materialLine);
			this.Status = (int)materialLine.Status;
		}

		/// <summary>
		/// Takes the shared line fields from mainCardLine first; the branch below then fills the
		/// item identity fields from one source or the other.
		/// </summary>
		public DBMaterialLine(SVMainCardLine mainCardLine, SVJobDetail jobDetailData, string jobHeader)
		{
			this.Id = mainCardLine.ID;
			this.Description = mainCardLine.Description;
			this.LongDescription = mainCardLine.LongDescription;
			this.IsFractionAllowedItem = mainCardLine.IsFractionAllowedItem;
			this.ItemCode = mainCardLine.ItemCode;
			this.ItemUnit = mainCardLine.ItemUnit;
			this.Quantity = mainCardLine.Quantity;
			this.IsSerialNumberItem = mainCardLine.IsSerialNumberItem;
			// A missing text-item flag counts as false.
			this.IsTextItem = mainCardLine.IsTextItem.HasValue ? mainCardLine.IsTextItem.Value : false;
			this.Amount = mainCardLine.Amount;
			this.UnitPrice = mainCardLine.UnitPrice;
			this.IsMainLine = false;
			this.JobHeader = jobHeader;
			this.LineReference = mainCardLine.LineReferenceID;
			this.PlanningId = mainCardLine.PlanningID;

			// Detail data overrides ItemCode, which was already set from the line above, and fills
			// Warranty from the detail's NoCharge flag.
			if (jobDetailData != null)
			{
				this.ItemId = jobDetailData.Item;
				this.ItemCode = jobDetailData.ItemCode;
				this.ItemDescription = jobDetailData.ItemDescription;
				this.WarehouseCode = jobDetailData.WarehouseCode;
				this.SerialNumber = jobDetailData.SerialNumber;
				this.SerialNumberCode = jobDetailData.SerialNumberCode;
				this.Warranty = jobDetailData.NoCharge;
				this.PartType = jobDetailData.PartType;
			}
			else
			{
				this.ItemId = mainCardLine.Item;
				this.ItemCode = mainCardLine.ItemCode;
				this.ItemDescription = mainCardLine.Description;
				this.WarehouseCode = mainCardLine.WarehouseCode;
				this.SerialNumber = mainCardLine.SerialNumber;
				this.SerialNumberCode = mainCardLine.SerialNumber;
				this.Warranty = mainCardLine.NoCharge;
				this.PartType = mainCardLine.PartType;
			}
		}

		/// <summary>
		/// Builds the line from one job-detail record: Id is the detail's JobDetailID, and ItemUnit
		/// comes from PackageDescription.
		/// </summary>
		public DBMaterialLine(SVJobDetailData jobDetailLine, string jobHeader)
		{
			this.Id = jobDetailLine.JobDetailID;
			this.Description = jobDetailLine.ItemDescription;
			this.LongDescription = jobDetailLine.LongDescription;
			this.IsFractionAllowedItem = jobDetailLine.IsFractionAllowedItem;
			this.ItemCode = jobDetailLine.ItemCode;
			this.ItemUnit = jobDetailLine.PackageDescription;
			this.Quantity = jobDetailLine.Quantity;
			this.IsSerialNumberItem = jobDetailLine.IsSerialNumberItem;
			this.IsTextItem = jobDetailLine.IsTextItem;
			this.Amount = jobDetailLine.Amount;
			this.UnitPrice = jobDetailLine.UnitPrice;
			this.IsMainLine = false;
			this.JobHeader = jobHeader;
			// LineReference stays null when the reference text is not a Guid.
			if (Guid.TryParse(jobDetailLine.LineReference, out Guid outGuid))
			{
				this.LineReference = outGuid;
			}
			this.PlanningId = jobDetailLine.PlanningID;

			this.ItemId = jobDetailLine.Item;
			this.ItemCode = jobDetailLine.ItemCode;
			this.ItemDescription = jobDetailLine.ItemDescription;
			this.WarehouseCode = jobDetailLine.WarehouseCode;
			this.SerialNumber = jobDetailLine.SerialNumber;
			this.SerialNumberCode = jobDetailLine.SerialCode;
			this.Warranty = jobDetailLine.NoCharge;
			this.PartType = jobDetailLine.PartType;
		}

		[PrimaryKey]
		public Guid Id { get; set; }

		public Guid? LineReference { get; set; }

		public Guid? ItemId { get; set; }

		public string ItemCode { get; set; }

		public string ItemDescription { get; set; }

		public string WarehouseCode { get; set; }

		public string WarehouseDescription { get; set; }

		public string Description { get; set; }

		public bool IsFractionAllowedItem { get; set; }

		public string ItemUnit { get; set; }

		public double Quantity { get; set; }

		public bool IsSerialNumberItem { get; set; }

		public bool IsTextItem { get; set; }

		public string LongDescription { get; set; }

		public double Amount { get; set; }

		/// <summary>
		/// UnitPrice may be null, while Amount always holds a number.
		/// </summary>
		public double? UnitPrice { get; set; }

		public bool IsMainLine { get; set; }

		public int Status { get; set; }

		public string JobHeader { get; set; }

		public bool Warranty { get; set; }

		public string SerialNumber { get; set; }

		public string SerialNumberCode { get; set; }

		public string PartType { get; set; }

		public Guid PlanningId { get; set; }
	}
}
