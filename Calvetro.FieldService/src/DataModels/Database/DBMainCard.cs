/*
 * Stores one SQLite row per job detail for a job card, keyed by JobDetailID. It can be filled in
 * three ways: by flattening server job data with its detail, by copying a server main card with an
 * optional problem/solution and configuration-address override, or by copying the app's MainCard
 * model. Status is kept as the int value of Models.Status. The parameterless constructor lets
 * SQLite create rows when it reads them.
 */
using System;
using Calvetro.FieldService.Models;
using SQLite;
using CyveTix;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBMainCard : DBBase
	{
		/// <summary>
		/// Dereferences data.Request, data.ServiceActivity, data.Configuration and their Address
		/// objects without checks, so each of them must be non-null.
		/// </summary>
		public DBMainCard(SVJobData data, SVJobDetailData jd)
		{
			this.JobDetailID = data.JobDetailID;
			this.JobHeaderID = data.JobHeaderID.ToString();
			this.ServiceItemID = data.ServiceItem.ToString();
			this.WarehouseCode = jd.WarehouseCode;

			// LineReference stays null when the detail's text is not a Guid, for example when it
			// is null or empty.
			var lineReference = new Guid();
			if (Guid.TryParse(jd.LineReference, out lineReference))
			{
				this.LineReference = lineReference;
			}

			this.AccountContactID = data.Request.ContactID;
			this.AccountContactName = data.Request.ContactName;
			this.AccountIsBlocked = data.Request.IsBlocked;
			this.ContactPhone = data.Request.ContactPhone;
			this.AccountID = data.Request.AccountID.ToString();
			this.AccountName = data.Request.AccountName;
			this.ActivityTypeDescription = data.ServiceActivity.TypeDescription;
			this.ServiceActivityID = data.ServiceActivity.ID.ToString();
			this.ActualRealization = jd.ActualRealisation;
			this.AddressLine1 = data.ServiceActivity.Address.AddressLine1;
			this.AddressLine2 = data.ServiceActivity.Address.AddressLine2;
			// Both Bedrnr and Division are set from the same CompanyNr value (the second at the
			// Division line below).
			this.Bedrnr = data.ServiceActivity.CompanyNr;
			this.City = data.ServiceActivity.Address.City;
			this.ConfigurationAddress = data.Configuration.Address.AddressLine1;
			this.ConfigurationAddressID = data.Configuration.Address.ID;
			this.ConfigurationCity = data.Configuration.Address.City;
			this.ConfigurationDescription = data.Configuration.Description;
			this.ConfigurationHeaderDescription = data.Configuration.HeaderDescription;
			this.ConfigurationID = data.Configuration.ConfigurationID.ToString();
			this.ConfigurationHeaderID = data.Configuration.ConfigurationHeaderID.ToString();
			this.ConfigurationLocation = data.Configuration.Location;
			this.ConfigurationZip = data.Configuration.Address.PostalCode;
			this.ConfigurationID = data.Configuration.ConfigurationID.ToString();
			this.ContactPhone = data.Request.ContactPhone;
			this.Division = data.ServiceActivity.CompanyNr;
			// The explicit cast needs a date to be present; a null end or start date throws here
			// instead of falling back to a default.
			this.EndDate = (DateTime)jd.EndDate;
			this.JobDetailRemarks = jd.Notes;
			this.PlanningID = jd.PlanningID.ToString();
			this.ProblemCode = data.ServiceActivity.ProblemCode;
			this.ProblemDescription = data.ServiceActivity.ProblemDescription;
			this.ProblemID = data.ServiceActivity.ProblemID;
			this.ProblemNote = data.ServiceActivity.ProblemNote;
			this.RequestDescription = data.Request.Description;
			// RequestHID stays 0 when HID is not numeric: "42" gives 42 and "A12" gives 0.
			var requestHID = 0;
			if(int.TryParse(data.Request.HID, out requestHID))
			{
				this.RequestHID = requestHID;
			}
			this.RequestID = data.Request.ID.ToString();
			this.RequestRemarks = data.Request.Remarks;
			this.ResourceID = jd.ResourceID;
			this.ResourceName = jd.ResourceFullName;
			this.SerialNumberDescription = jd.SerialNumber;
			this.ServiceActivityID = data.ServiceActivity.ID.ToString();
			this.ServiceRemarks = data.ServiceActivity.Remarks;
			this.Signed = jd.Signed;
			this.SolutionCode = data.ServiceActivity.SolutionCode;
			this.SolutionDescription = data.ServiceActivity.SolutionDescription;
			this.SolutionID = data.ServiceActivity.SolutionID;
			this.SolutionNote = data.ServiceActivity.SolutionNote;
			this.StartDate = (DateTime)jd.StartDate;
			// Rows built from server job data start with the NoChange status.
			this.Status = (int)Models.Status.NoChange;
			this.ZipCode = data.ServiceActivity.Address.PostalCode;
			this.ActualRealization = jd.ActualRealisation;
			this.ReadOnly = jd.ReadOnly;
		}

		/// <summary>
		/// Copies matching values from the server card first; later assignments then overwrite
		/// Status, Division, and the problem, solution and address fields.
		/// </summary>
		public DBMainCard(SVMainCard data, SVProblemSolution problemSolution, SVConfigurationAddress configurationAddress)
		{
			this.CopyFrom(data);
			this.Status = (int)data.Status;
			this.Division = data.Bedrnr;

			// A null problemSolution leaves the problem and solution fields exactly as they were
			// copied from data.
			if(problemSolution != null)
			{
				this.ProblemID = problemSolution.ProblemID;
				this.ProblemCode = problemSolution.ProblemCode;
				this.ProblemDescription = problemSolution.ProblemDescription;
				this.ProblemNote = problemSolution.ProblemNote;

				this.SolutionID = problemSolution.SolutionID;
				this.SolutionCode = problemSolution.SolutionCode;
				this.SolutionDescription = problemSolution.SolutionDescription;
				this.SolutionNote = problemSolution.SolutionNote;
			}

			// A supplied configuration address replaces the copied address ID, line, city and
			// postcode.
			if (configurationAddress != null)
			{
				this.ConfigurationAddressID = configurationAddress.ID;
				this.ConfigurationAddress = configurationAddress.AddressLine1;
				this.ConfigurationCity = configurationAddress.City;
				this.ConfigurationZip = configurationAddress.PostCode;
			}
			else
			{
				// Without one, a copied address text that parses as a Guid is moved into
				// ConfigurationAddressID and the text is cleared;
				// "3f2504e0-4f89-11d3-9a0c-0305e82c3301" becomes the ID with an empty address,
				// while ordinary street text is kept.
				Guid result = new Guid();
				if(Guid.TryParse(ConfigurationAddress, out result))
				{
					this.ConfigurationAddressID = result;
					this.ConfigurationAddress = string.Empty;
				}
			}
		}

		public DBMainCard(MainCard main)
		{
			this.CopyFrom(main);
			this.Status = (int)main.Status;
		}

		public DBMainCard() : base() { }

		[PrimaryKey]
		public Guid JobDetailID { get; set; }

		public Guid? LineReference { get; set; }

		public string WarehouseCode { get; set; }

		public string ProblemDescription { get; set; }

		public string ProblemNote { get; set; }

		public string SolutionNote { get; set; }

		public string SolutionCode { get; set; }

		public string SolutionDescription { get; set; }

		public string ProblemCode { get; set; }

		public string AccountName { get; set; }

		public string ResourceName { get; set; }

		public string AccountContactName { get; set; }

		public bool AccountIsBlocked { get; set; }

		public string ContactPhone { get; set; }

		public int RequestHID { get; set; }

		public int ResourceID { get; set; }

		public Guid? ProblemID { get; set; }

		public Guid? SolutionID { get; set; }

		public Guid? AccountContactID { get; set; }

		public Guid? ConfigurationAddressID { get; set; }

		public bool ActualRealization { get; set; }

		public bool Signed { get; set; }

		public string ActivityTypeDescription { get; set; }

		public string AddressLine1 { get; set; }

		public string AddressLine2 { get; set; }

		public string City { get; set; }

		public string ConfigurationDescription { get; set; }

		public string ConfigurationHeaderDescription { get; set; }

		public string SerialNumberDescription { get; set; }

		public DateTime EndDate { get; set; }

		public string RequestDescription { get; set; }

		public DateTime StartDate { get; set; }

		public string ZipCode { get; set; }

		public string AccountID { get; set; }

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

		public bool ReadOnly { get; set; }

		public string ConfigurationHeaderID { get; set; }

		/// <summary>
		/// No constructor here assigns it, so it stays 0 unless CopyFrom or other code sets it.
		/// </summary>
		public int RelatedJobsCount { get; set; }

		public int Status { get; set; }

		public string ConfigurationCity { get; set; }

		public string ConfigurationZip { get; set; }

		public Guid? SignIdentifier { get; set; }
	}
}
