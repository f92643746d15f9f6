/*
 * Work-list entry for one job detail. It combines account, request, problem, configuration and
 * engineer data with a customer address and a separate service address. The two constructors map a
 * service record and a database record field by field. Only the database one also sets LastUpdated
 * and SerialNumberDescription. Neither sets SerialNumber, ItemCode, Country or Status.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class ToDoItem : BaseModel
    {
        public string AccountName { get; set; }

        public string RequestColor { get; set; }

        public string ActivityTypeDescription { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string RequestDescription { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string ZipCode { get; set; }

        public bool ActualRealization { get; set; }

        public Guid JobDetailId { get; set; }

        public Guid JobHeaderId { get; set; }

        public Guid AccountId { get; set; }

        public string ConfigurationHeader { get; set; }

        public string ProblemDescription { get; set; }

        public string ProblemCode { get; set; }

        public string Engineer { get; set; }

        public bool Signed { get; set; }

        public string ServiceAddress { get; set; }

        public string ServiceCity { get; set; }

        public string ServiceZipCode { get; set; }

        public string SerialNumberDescription { get; set; }

        public string SerialNumber { get; set; }

        public string ItemCode { get; set; }
        public string Country { get; set; }

        public string ConfigurationDescription { get; set; }

        public ToDoItem()
        {
        }

        /// <summary>
        /// Maps the service record. The ids are copied as they are, and the two address pairs are
        /// joined into single strings.
        /// </summary>
        public ToDoItem(SVToDoItem data)
        {
            JobDetailId = data.JobDetailID;
            JobHeaderId = data.JobHeaderID;
            AccountId = data.AccountID;

            AccountName = data.AccountName;
            RequestColor = data.RequestColor;
            ActivityTypeDescription = data.ActivityTypeDescription;
            this.Address = (data.AddressLine1 + " " + data.AddressLine2);
            
            if (!string.IsNullOrWhiteSpace(data.ServiceAddressLine1))
            {
                ServiceAddress = (data.ServiceAddressLine1 + " " + data.ServiceAddressLine2);
            }
            ServiceZipCode = data.ServiceZipCode;
            ServiceCity = data.ServiceCity;

            
            City = data.City;
            ZipCode = data.ZipCode;
            RequestDescription = data.RequestDescription;
            StartDate = data.StartDate;
            EndDate = data.EndDate;
            ActualRealization = data.ActualRealization;
            ConfigurationHeader = data.ConfigurationHeader;
            ProblemCode = data.ProblemCode;
            ProblemDescription = data.ProblemDescription;
            Signed = data.Signed;
            Engineer = data.Engineer;
            ConfigurationDescription = data.ConfigurationDescription;
        }

        /// <summary>
        /// Maps the database record with the same rules as the service constructor, plus
        /// LastUpdated and SerialNumberDescription.
        /// </summary>
        public ToDoItem(DBTodoItem data)
        {
            Engineer = data.Engineer;
            JobDetailId = data.JobDetailID;
            JobHeaderId = data.JobHeaderID;
            AccountId = data.AccountID;

            AccountName = data.AccountName;
            RequestColor = data.RequestColor;
            ActivityTypeDescription = data.ActivityTypeDescription;
            this.Address = (data.AddressLine1 + " " + data.AddressLine2);
            City = data.City;
            ZipCode = data.ZipCode;
            if (!string.IsNullOrWhiteSpace(data.ServiceAddressLine1))
            {
                ServiceAddress = (data.ServiceAddressLine1 + " " + data.ServiceAddressLine2);
            }
            ServiceZipCode = data.ServiceZipCode;
            ServiceCity = data.ServiceCity;
            RequestDescription = data.RequestDescription;
            StartDate = data.StartDate;
            EndDate = data.EndDate;
            ActualRealization = data.ActualRealization;
            ConfigurationHeader = data.ConfigurationHeader;
            ConfigurationDescription = data.ConfigurationDescription;
            ProblemCode = data.ProblemCode;
            ProblemDescription = data.ProblemDescription;
            // Only this constructor sets the LastUpdated inherited from BaseModel, so items built
            // from service data keep it null.
            LastUpdated = data.LastUpdated;
            Signed = data.Signed;
            SerialNumberDescription = data.SerialNumberDescription;
        }
    }
}
