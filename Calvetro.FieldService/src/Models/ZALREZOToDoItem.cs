/*
 * Flat to-do row for a job detail. It holds quantity, realized amount, item code, activity and
 * request descriptions, request HID, dates and three request text free fields. It is copied field
 * by field from a ZALREZOSVToDoItem.
 */
using System;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models {
    public class ZALREZOToDoItem : BaseModel {
        public Guid JobDetailID { get; set; }

        public double Quantity { get; set; }

        public double ActualRealization { get; set; }

        public string ItemCode { get; set; }

        public string ActivityDescription { get; set; }

        public int RequestHID { get; set; }

        public string RequestDescription { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// Only request text free fields 5, 6 and 11 are carried.
        /// </summary>
        public string RequestTextFreeField5 { get; set; }

        public string RequestTextFreeField6 { get; set; }

        public string RequestTextFreeField11 { get; set; }

        public ZALREZOToDoItem() {
        }

        /// <summary>
        /// Each property is read from the source's member of the same name starting with a
        /// lower-case letter, except JobDetailID. Status and LastUpdated from BaseModel are left
        /// unset.
        /// </summary>
        public ZALREZOToDoItem(ZALREZOSVToDoItem data) {
            JobDetailID = data.JobDetailID;
            Quantity = data.quantity;
            ActualRealization = data.actualRealization;
            ItemCode = data.itemCode;
            ActivityDescription = data.activityDescription;
            RequestHID = data.requestHID;
            RequestDescription = data.requestDescription;
            StartDate = data.startDate;
            EndDate = data.endDate;
            RequestTextFreeField5 = data.requestTextFreeField5;
            RequestTextFreeField6 = data.requestTextFreeField6;
            RequestTextFreeField11 = data.requestTextFreeField11;
        }
    }
}
