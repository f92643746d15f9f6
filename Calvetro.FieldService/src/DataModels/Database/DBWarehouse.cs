/*
 * Stores one SQLite row per warehouse code. It is filled from a service warehouse's code,
 * description, division and contact-person flag.
 */
using SQLite;
using CyveTix;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.DataModels.Database
{
    public class DBWarehouse : DBBase
    {
		public DBWarehouse() { }

		public DBWarehouse(SVWarehouse serviceWarehouse)
		{
			Code = serviceWarehouse.Code;
			Description = serviceWarehouse.Description;
			Division = serviceWarehouse.Division;
			// ItemCount always starts at 0 here, whatever the source record holds.
			ItemCount = 0;
			IsContactPerson = serviceWarehouse.IsContactPerson;
		}

		[PrimaryKey]
		public string Code { get; set; }

		public string Description { get; set; }

		public long ItemCount { get; set; }

		public bool IsContactPerson { get; set; }
	}
}
