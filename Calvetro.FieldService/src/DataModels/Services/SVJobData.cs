/*
 * Service payload for one job: the header, service item and job detail IDs, the job's detail
 * lines, and the configuration, request and service activity it belongs to.
 */
using System;
using CyveTix.DataSources.DataModels;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVJobData
    {
        public Guid JobHeaderID { set; get; }
        public Guid ServiceItem { set; get; }
        public Guid JobDetailID { set; get; }
        public ResultsList<SVJobDetailData> JobDetails { set; get; }
        public SVConfigurationData Configuration { set; get; }
        public SVRequestData Request { set; get; }
        public SVServiceActivityData ServiceActivity { set; get; }
    }

    /// <summary>
    /// One job detail line as sent by the service. DBHourLine's job-detail constructor turns it
    /// into a local hour line.
    /// </summary>
    public class SVJobDetailData
    {
        public Guid JobDetailID { get; set; }
        public String Type { get; set; }
        public String Notes { get; set; }
        public Guid PlanningID { get; set; }
        public int ResourceID { get; set; }
        public string ResourceFullName { get; set; }
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// Times arrive as strings beside nullable dates. DBHourLine parses them as HH:mm and fills
        /// blank ones from the date, writing the result back here.
        /// </summary>
        public string StartTime { get; set; }
        public DateTime? EndDate { get; set; }
        public string EndTime { get; set; }
        public bool Signed { get; set; }
        public bool ActualRealisation { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Held as a string rather than a Guid. DBHourLine parses it and treats null as marking a
        /// main line.
        /// </summary>
        public String LineReference { get; set; }
        public String ItemCode { get; set; }
        public string EntryType { get; set; }
        public DateTime SysCreated { get; set; }
        public bool IsTextItem { get; set; }
        public string LongDescription { get; set; }
        public double Amount { get; set; }
        public double UnitPrice { get; set; }
        public Guid? Item { get; set; }
        public double? HoursRequired { get; set; }

        public bool NoCharge { get; set; }
        public string WarehouseCode { get; set; }
        public string SerialNumber { get; set; }
        public string PartType { get; set; }
        public double Quantity { get; set; }
        public string SerialCode { get; set;}
        public string ItemDescription { get; set; }
        public bool IsFractionAllowedItem { get; set; }
        /// <summary>
        /// Copied into DBHourLine.ItemUnit.
        /// </summary>
        public string PackageDescription { get; set; }
        public bool IsSerialNumberItem { get; set; }
    }
}
