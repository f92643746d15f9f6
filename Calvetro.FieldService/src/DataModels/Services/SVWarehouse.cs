/*
 * Service payload for one warehouse: code, description and division, an integer Contact, and flags
 * for blocked, main, contact person and access.
 */
namespace Calvetro.FieldService.DataModels.Services
{
	public class SVWarehouse
	{
		public string Code { get; set; }
		public string Description { get; set; }
		public string Division { get; set; }
		public bool IsContactPerson { get; set; }
		public bool Blocked { get; set; }
		public bool HasAccessToWarehouse { get; set; }
		public bool IsMainWarehouse { get; set; }
		public int Contact { get; set; }
	}
}
