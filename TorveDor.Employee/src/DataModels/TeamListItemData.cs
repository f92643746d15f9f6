/*
 * A minimal team member entry for lists: identifier, job title and full name.
 */
namespace TorveDor.Employee.DataModels
{
	public class TeamListItemData
	{
		public int ID { get; set; }
		public string JobTitle { get; set; }
		public string FullName { get; set; }
    }
}
