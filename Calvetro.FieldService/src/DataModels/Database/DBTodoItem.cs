using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Services;
using SQLite;
using System;
using System.Linq;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBTodoItem : DBBase
	{
		public DBTodoItem()
		{ }

		public DBTodoItem(Models.ToDoItem data)
		{
			this.CopyFrom(data);
		}

		/// <summary>
		/// Stamps LastUpdated with local time after the copy, so any value copied from the server
		/// item is replaced.
		/// </summary>
		public DBTodoItem(SVToDoItem data)
		{
			this.CopyFrom(data);
			LastUpdated = DateTime.Now;
		}

		public DBTodoItem(SVJobData data)
		{
			// Takes the first detail whose JobDetailID equals the job's own; when none matches,
			// JobDetailID, the dates, ActualRealization, Signed and ItemCode keep their defaults.
			var jobDetail = data.JobDetails.results.FirstOrDefault(x => x.JobDetailID.Equals(data.JobDetailID));
			if (jobDetail != null)
			{
				this.JobDetailID = jobDetail.JobDetailID;
				// A missing start or end date on the matching detail leaves that date at its default.
				this.StartDate = jobDetail.StartDate.GetValueOrDefault();
				this.EndDate = jobDetail.EndDate.GetValueOrDefault();
				this.ActualRealization = jobDetail.ActualRealisation;
				this.Signed = jobDetail.Signed;
				ItemCode = jobDetail.ItemCode;
			}

			this.JobHeaderID = data.JobHeaderID;
			// The Service* fields come from the service activity address, while AddressLine1,
			// AddressLine2, ZipCode and City below come from the configuration address.
			this.ServiceAddressLine1 = data.ServiceActivity.Address.AddressLine1;
			ServiceAddressLine2 = data.ServiceActivity.Address.AddressLine2;
			ServiceCity = data.ServiceActivity.Address.City;
			ServiceZipCode = data.ServiceActivity.Address.PostalCode;
			ActivityTypeDescription = data.ServiceActivity.TypeDescription;
			// AccountID keeps its default when the request has no account.
			if(data.Request.AccountID.HasValue)
				this.AccountID = (Guid)data.Request.AccountID;
			this.AccountName = data.Request.AccountName;
			RequestColor = data.Request.RequestColor;
			RequestDescription = data.Request.Description;
			AddressLine1 = data.Configuration.Address.AddressLine1;
			AddressLine2 = data.Configuration.Address.AddressLine2;
			this.ZipCode = data.Configuration.Address.PostalCode;
			City = data.Configuration.Address.City;
			ConfigurationHeader = data.Configuration.HeaderDescription;
			ConfigurationDescription = data.Configuration.Description;
			Engineer = data.Configuration.Engineer.ToString();
			SerialNumberDescription = data.Configuration.SerialNumberDescription;
			SerialNumber = data.Configuration.SerialNumber;
			ProblemCode = data.ServiceActivity.ProblemCode;
			ProblemDescription = data.ServiceActivity.ProblemDescription;
			LastUpdated = DateTime.Now;
		}

		[PrimaryKey]
		public Guid JobDetailID { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public bool ActualRealization { get; set; }
		
		public Guid JobHeaderID { get; set; }

		public Guid AccountID { get; set; }

		public string AccountName { get; set; }

		public string RequestColor { get; set; }

		public string RequestDescription { get; set; }

		public string AddressLine1 { get; set; }

		public string AddressLine2 { get; set; }

		public string City { get; set; }

		public string ZipCode { get; set; }

		public string ServiceAddressLine1 { get; set; }

		public string ServiceAddressLine2 { get; set; }

		public string ServiceCity { get; set; }

		public string ServiceZipCode { get; set; }

		public string ActivityTypeDescription { get; set; }

		public string ConfigurationHeader { get; set; }

		public string ConfigurationDescription { get; set; }

		public string ItemCode { get; set; }

		public string SerialNumber { get; set; }

		public string SerialNumberDescription { get; set; }

		public string ProblemDescription { get; set; }

		public string ProblemCode { get; set; }

		public string Engineer { get; set; }

		public bool Signed { get; set; }

		/// <summary>
		/// Only the copy constructors can fill Status; the job-data constructor leaves it at 0.
		/// </summary>
		public int Status { get; set; }

		public string Country { get; set; }
	}
}
