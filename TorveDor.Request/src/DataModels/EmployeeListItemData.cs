
/*
 * Two list rows, one for employees and one for team members, that differ only in Name versus
 * FullName.
 */
namespace TorveDor.Request.DataModels
{
    public class EmployeeListItemData
    {
        public int ID { get; set; }
        public string JobTitle { get; set; }
        public string Name { get; set; }
    }

    public class TeamListItemData
    {
        public int ID { get; set; }
        public string JobTitle { get; set; }
        public string FullName { get; set; }
    }
}
