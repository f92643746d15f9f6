/*
 * One row of a to-do list, flattening job, account, request, problem, configuration and two
 * addresses into plain fields. It carries a sqlite-net primary key, so it can also be stored as a
 * local table.
 */
using System;
using SQLite;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVToDoItem
    {
        /// <summary>
        /// Keyed by JobDetailID, so at most one to-do row per job detail is stored.
        /// </summary>
        [PrimaryKey]
        public Guid JobDetailID { get; set; }
        public String AccountName { set; get; }
        public String RequestColor { set; get; }
        public String ActivityTypeDescription { set; get; }
        public String AddressLine1 { set; get; }
        public String AddressLine2 { set; get; }
        public String City { set; get; }
        public String RequestDescription { set; get; }
        public DateTime StartDate { set; get; }
        public DateTime EndDate { set; get; }
        public String ZipCode { set; get; }
        /// <summary>
        /// Spelled ActualRealization here but ActualRealisation in SVJobDetailData, so code
        /// matching the two by name has to allow for the difference.
        /// </summary>
        public bool ActualRealization { set; get; }
        public Guid JobHeaderID { set; get; }
        public Guid AccountID { set; get; }
        public string ConfigurationHeader { set; get; }
        public string ProblemDescription { set; get; }
        public string ProblemCode { set; get; }
        public string Engineer { set; get; }
        public bool Signed { set; get; }
        /// <summary>
        /// The Service fields form a second address beside AddressLine1, AddressLine2, City and
        /// ZipCode.
        /// </summary>
        public string ServiceAddressLine1 { set; get; }
        public string ServiceAddressLine2 { set; get; }
        public string ServiceCity { set; get; }
        public string ServiceZipCode { set; get; }
        public string SerialNumberDescription { set; get; }
        public string SerialNumber { set; get; }
        public string ItemCode { set; get; }
        public string Country { set; get; }
        public string ConfigurationDescription { set; get; }
    }
}
