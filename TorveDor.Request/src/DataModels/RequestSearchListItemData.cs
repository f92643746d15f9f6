/*
 * Search hit for a request, with nullable start, end, modified and created dates and a nullable
 * current actor. Its length is given twice, once in days and once in hours.
 */
using System;

namespace TorveDor.Request.DataModels
{
    public class RequestSearchListItemData
    {
        public string Description { get; set; }

        public Guid ID { get; set; }

        public int Status { get; set; }

        public double DurationInDay { get; set; }

        public double DurationInHour { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string StatusDescription { get; set; }

        public string RequestTypeDescription { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public int? CurrentActorID { get; set; }

        public string AccountName { get; set; }

        public string AccountID { get; set; }

        public DateTime? CreatedDate { get; set; }

    }
}
