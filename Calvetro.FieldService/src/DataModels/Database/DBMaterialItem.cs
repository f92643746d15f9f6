/*
 * Stores one SQLite row per item and warehouse, filled from a service material item by property
 * copy. The row is keyed by a composite string, so the same item held in two warehouses gets two
 * rows.
 */
using Calvetro.FieldService.Models;
using SQLite;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBMaterialItem : DBBase
	{
		public DBMaterialItem()
		{
		}

		public DBMaterialItem(SVMaterialItem materialItem, string division)
		{
			this.CopyFrom(materialItem);
			this.ItemID = materialItem.ItemID;
			// Builds the key from warehouse and item, so WarehouseCode "W01" with ItemID "123"
			// gives "W01-123".
			this.UniqueKey = string.Format("{0}-{1}", materialItem.WarehouseCode, materialItem.ItemID);
		}

		[PrimaryKey]
		public string UniqueKey { get; set; }

		public string WarehouseCode { get; set; }

		public string ItemID { get; set; }

		public string ItemCode { get; set; }

		public string ItemDescription { get; set; }

		public bool IsFractionAllowedItem { get; set; }

		public string Condition { get; set; }

		public string LongDescription { get; set; }

		public string Unit { get; set; }

		public bool IsTextItem { get; set; }

		public bool IsBatchItem { get; set; }

		public bool IsSerialNumberItem { get; set; }
	}
}
