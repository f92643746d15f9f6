/*
 * Base for the stored record types, giving each of them a nullable last-update time and a division
 * string.
 */
using System;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBBase
	{
		public DBBase()
		{ }
		public DateTime? LastUpdated { get; set; }

		public string Division { get; set; }
	}
}
