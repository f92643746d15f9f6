/*
 * A flat row for an employee list: a numeric ID plus a short name and a full name, both plain
 * strings.
 */
namespace TorveDor.Social.DataModels
{
    public class EmployeeListItemData
    {
        public int ID
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string FullName
        {
            get;
            set;
        }
    }
}
