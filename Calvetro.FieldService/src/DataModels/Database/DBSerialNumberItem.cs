/*
 * Stores one SQLite row per serial number of an item. It copies HID, number, item code and
 * LastUpdated from the service record and takes the division from the caller.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Services;
using SQLite;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBSerialNumberItem : DBBase
	{
		public DBSerialNumberItem()
		{
		}

		public DBSerialNumberItem(SVSerialNumberItem serialNumberItem, string division)
		{
			this.HID = serialNumberItem.HID;
			this.Number = serialNumberItem.Number;
			this.ItemCode = serialNumberItem.ItemCode;
			this.LastUpdated = serialNumberItem.LastUpdated;
			// Joins item code and HID, so "X100" with HID 7 gives "X100-7" and the same HID under
			// another item gives a separate row.
			this.UniqueKey = string.Format("{0}-{1}", serialNumberItem.ItemCode, serialNumberItem.HID);
			this.Division = division;
		}

		[PrimaryKey]
		public string UniqueKey { get; set; }

		public int HID { get; set; }

		public string Number { get; set; }

		public string ItemCode { get; set; }
	}
}
