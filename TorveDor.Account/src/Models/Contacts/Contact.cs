/*
 * App-side contact model with the same properties as ContactData, under Id-cased names; IsActive
 * stands where the data shape has Active.
 */
using System;

namespace TorveDor.Account.Models.Contacts
{
    /// <summary>
    /// Contact person of an account, as read from and saved to ContactData field for field.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Id holds the value ContactData carries as ContactID.
        /// </summary>
        public Guid Id { get; set; }
        public string FullName { get; set; }
        public string Title { get; set; }
        public string TitleDescription { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Initials { get; set; }
        public string LastName { get; set; }
        public string JobDescription { get; set; }
        public bool MainContact { get; set; }
        public Guid AccountId { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
        public string AccountTypeDescription { get; set; }
        public string PhoneNumber { get; set; }
        public string MobileNumber { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// Kept as a string, matching ContactData.PersonID, not as a Guid like Id.
        /// </summary>
        public string PersonId { get; set; }
        /// <summary>
        /// IsActive holds the value ContactData carries as Active.
        /// </summary>
        public bool IsActive { get; set; }
    }
}
