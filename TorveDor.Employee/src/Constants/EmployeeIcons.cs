/*
 * Holds the resource paths of the employee and team SVG icons as static strings that can be
 * reassigned.
 */
namespace TorveDor.Employee.Constants
{
	public class EmployeeIcons
	{
		public static string Employee = "TorveDor.Employee.Assets.Icons.Employee.svg";
		public static string Team = "TorveDor.Employee.Assets.Icons.Team.svg";
		public EmployeeIcons()
		{

		}
	}
}
