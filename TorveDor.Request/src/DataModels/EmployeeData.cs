/*
 * Employee profile with work contact details, language, subordinate count and manager fields.
 * ManagerId is nullable, so an employee can have no manager, and ModifiedDate is kept as a string
 * rather than a DateTime.
 */
namespace TorveDor.Request.DataModels
{
    public class EmployeeData
    {
        public int ID { get; set; }
        public string FullName { get; set; }
        public string JobTitleDescription { get; set; }
        public string EmailWork { get; set; }
        public string PhoneWork { get; set; }
        public string PhoneWorkMobile { get; set; }
        public int? ManagerId { get; set; }
        public string ManagerFullName { get; set; }
        public string Language { get; set; }
        public string ModifiedDate { get; set; }
        public int SubordinatesCount { get; set; }
        public string ManagerJobTitleDescription { get; set; }
    }
}
