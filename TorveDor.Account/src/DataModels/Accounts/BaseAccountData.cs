/*
 * Defines the shared account record: identity, name, customer type, mailing address, contact
 * channels, status and one contact's details, all settable with no validation. Code fields such as
 * CustomerType, MailingCountry and MailingState sit beside matching Description fields, and
 * nothing keeps each pair in step.
 */
using System;
namespace TorveDor.Account.DataModels.Accounts
{
    public abstract class BaseAccountData
    {
        #region Constructors

        /// <summary>
        /// Account data entity
        /// </summary>
		public BaseAccountData() : base()
        {
        }
        #endregion

        #region Public Properties


        /// <summary>
        /// As a non-nullable Guid this is Guid.Empty until assigned, so an unset record cannot be
        /// told apart by null.
        /// </summary>
        public Guid ID { get; set; }

        public string AccountName { get; set; }

        public string CustomerType { get; set; }

        public string CustomerTypeDescription { get; set; }

    

        /// <summary>
        /// Stored on its own: nothing here builds it from the first, middle and last name fields.
        /// </summary>
        public string ContactFullName { get; set; }

        public string MailingCountry { get; set; }

        public string MailingCountryDescription { get; set; }

        public string MailingCity { get; set; }

        public string MailingAddress1 { get; set; }

        public string MailingPostcode { get; set; }

        public string MailingState { get; set; }

        public string MailingStateDescription { get; set; }

        public string PhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public string WebAddress { get; set; }

        /// <summary>
        /// Unlike ID and ContactID this may be null.
        /// </summary>
        public Guid? PersonID { get; set; }

        /// <summary>
        /// Defaults to false, so a new record counts as not blocked.
        /// </summary>
        public bool Blocked { get; set; }

        public string CustomerStatus { get; set; }

        #region Contact

        public Guid ContactID { get; set; }

        public string ContactPhoneNumber { get; set; }

        public string ContactTitle { get; set; }

        public string ContactFirstName { get; set; }

        public string ContactMiddleName { get; set; }

        public string ContactLastName { get; set; }

        public string JobDescription { get; set; }

        public string ContactEmail { get; set; }

        public string ContactMobileNo { get; set; }

        #endregion
        #endregion
    }
}
