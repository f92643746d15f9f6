/*
 * To-do entry for one job detail: quantity, actual realization, item code, activity and request
 * data, start and end dates, and three request text free fields. Every member except JobDetailID
 * uses a lower camel case name.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class ZALREZOSVToDoItem
    {
        public Guid JobDetailID { get; set; }
        public double quantity { get; set; }
        public double actualRealization { get; set; }
        public string itemCode { get; set; }
        public string activityDescription { get; set; }
        public int requestHID { get; set; }
        public string requestDescription { get; set; }
        
        public DateTime startDate { get; set; }

        public DateTime endDate { get; set; }
        
        public string requestTextFreeField5 { get; set; }

        public string requestTextFreeField6 { get; set; }

        public string requestTextFreeField11 { get; set; }

    }
}
