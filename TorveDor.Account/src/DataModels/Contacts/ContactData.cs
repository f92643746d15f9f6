/*
 * Carries one contact person as plain settable properties, with ID-suffixed names that also appear
 * among the contact query field constants.
 */
using System;

namespace TorveDor.Account.DataModels.Contacts
{
    /// <summary>
    /// Contact person as the ContactPerson entity set sends and receives it.
    /// </summary>
    public class ContactData
    {
        public Guid ContactID { get; set; }
        public string FullName { get; set; }
        public string Title { get; set; }
        public string TitleDescription { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Initials { get; set; }
        public string LastName { get; set; }
        public string JobDescription { get; set; }
        public bool MainContact { get; set; }
        public Guid AccountID { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
        public string AccountTypeDescription { get; set; }
        public string PhoneNumber { get; set; }
        public string MobileNumber { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// PersonID is a string here, unlike ContactID and AccountID, which are Guids.
        /// </summary>
        public string PersonID { get; set; }
        /// <summary>
        /// Active is the field name the contact queries refer to as FieldActive.
        /// </summary>
        public bool Active { get; set; }
    }
}
