/*
 * A minimal employee entry for lists: identifier, job title and name.
 */
namespace TorveDor.Employee.DataModels
{
	public class EmployeeListItemData
	{
		public int ID { get; set; }
		public string JobTitle { get; set; }
		public string Name { get; set; }
    }
}
