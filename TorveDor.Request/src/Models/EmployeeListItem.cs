/*
 * Holds an employee's integer id, name and job title for a list.
 */
namespace TorveDor.Request.Models
{
    public class EmployeeListItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string JobTitle { get; set; }
    }
}
