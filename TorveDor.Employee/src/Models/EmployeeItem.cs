/*
 * One employee's details as an app model: contact data, an optional manager id (null when there is
 * none), the manager's name and title, language, subordinate count, and a modification date kept
 * as text.
 */
namespace TorveDor.Employee.Models
{
	public class EmployeeItem
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string JobTitle { get; set; }
		public string EmailAddress { get; set; }
		public string PhoneNumber { get; set; }
		public string MobilePhoneNumber { get; set; }
		public int? ManagerId { get; set; }
		public string ManagerFullName { get; set; }
		public string Language { get; set; }
		public string ModifiedDate { get; set; }
		public int SubordinatesCount { get; set; }
		public string ManagerJobTitle { get; set; }
    }
}
