/*
 * A list entry for one employee that carries an extra AnalyticsRole string.
 */
namespace TorveDor.Employee.Models
{
	public class EmployeeListItem
	{
		public string AnalyticsRole { get; set; }
		public int Id { get; set; }
		public string Name { get; set; }
		public string JobTitle { get; set; }
    }
}
