/*
 * Builds an app-side request model from the service's request data, copying its ids, texts, color,
 * account and contact fields and wrapping its address in the app's Address model.
 */
using System;
using DataModels = Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class Request
    {
        public Request(DataModels.Services.SVRequestData request)
        {
            // The address is converted first, so a null request throws here before any other
            // property is set.
            this.Address = new Address(request.Address);
            this.ID = request.ID;
            this.HID = request.HID;
            this.Remarks = request.Remarks;
            this.Description = request.Description;
            this.RequestColor = request.RequestColor;
            this.AccountID = request.AccountID;
            this.AccountName = request.AccountName;
            this.ContactID = request.ContactID;
            this.ContactName = request.ContactName;
            this.ContactPhone = request.ContactPhone;
        }

        public Guid ID { get; set; }
        public string HID { get; set; }
        public string Remarks { get; set; }
        public string Description { get; set; }
        public string RequestColor { get; set; }
        /// <summary>
        /// Account and contact ids are nullable, so a request may have neither; the names and phone
        /// are copied as they are.
        /// </summary>
        public Guid? AccountID { get; set; }
        public string AccountName { get; set; }
        public Address Address { get; set; }
        public Guid? ContactID { get; set; }
        public String ContactName { get; set; }
        public String ContactPhone { get; set; }
    }
}
