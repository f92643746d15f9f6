/*
 * Row model for a main card, stored through SQLite-net with JobDetailID as the primary key. It
 * puts job detail, request, problem, account, contact, resource and configuration data into one
 * flat record. Several identifiers are strings here, among them JobHeaderID, ServiceActivityID,
 * RequestID and ConfigurationID, while others are nullable Guids, so matching them against other
 * models needs conversion.
 */
using Calvetro.FieldService.Models;
using SQLite;
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVMainCard
    {
        public SVMainCard()
        { }

	    /// <summary>
	    /// Marked [PrimaryKey] for SQLite, so saving a second card with the same JobDetailID either
	    /// conflicts with the existing row or replaces it, depending on the insert call used.
	    /// </summary>
	    [PrimaryKey]
		public Guid JobDetailID { get; set; }

	    public int RequestHID { get; set; }

	    public bool ActualRealization { get; set; }

	    /// <summary>
	    /// ProblemID and SolutionID are nullable Guids, so a card may carry no problem or solution
	    /// link.
	    /// </summary>
	    public Guid? ProblemID { get; set; }
	    public string ProblemCode { get; set; }
	    public string ProblemDescription { get; set; }
	    public Guid? SolutionID { get; set; }

	    public string WarehouseCode { get; set; }

	    public bool Signed { get; set; }

	    public string ActivityTypeDescription { get; set; }
	    public string AddressLine1 { get; set; }
	    public string AddressLine2 { get; set; }
	    public string City { get; set; }
	    public string ConfigurationDescription { get; set; }
		public string ConfigurationHeaderDescription { get; set; }
		public string SerialNumberDescription { get; set; }
		/// <summary>
		/// StartDate and EndDate are non-nullable, so a card that has no dates reads
		/// DateTime.MinValue.
		/// </summary>
		public DateTime EndDate { get; set; }
	    public string RequestDescription { get; set; }
	    public DateTime StartDate { get; set; }
	    public string ZipCode { get; set; }

	    public string ProblemNote { get; set; }
	    public string ProblemSolution { get; set; }


	    public string AccountID { get; set; }
	    public string AccountName { get; set; }
	    public string ResourceName { get; set; }
	    public string AccountContactName { get; set; }
	    public Guid? AccountContactID { get; set; }
	    public string ContactPhone { get; set; }

	    public int ResourceID { get; set; }
	    public string ConfigurationID { get; set; }
	    public string ConfigurationLocation { get; set; }
	    public string Bedrnr { get; set; }
	    public string JobHeaderID { get; set; }
	    public string ServiceActivityID { get; set; }
	    public string ServiceRemarks { get; set; }
	    public string RequestRemarks { get; set; }
	    public string JobDetailRemarks { get; set; }
		public string RequestID { get; set; }

		public string ServiceItemID { get; set; }
		public string PlanningID { get; set; }
		public string ConfigurationAddress { get; set; }
		public Guid? LineReference { get; set; }
		public bool ReadOnly { get; set; }
		public string ConfigurationHeaderID { get; set; }
		public int RelatedJobsCount { get; set; }
		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
	    public Status Status { get; set; }
	}
}
