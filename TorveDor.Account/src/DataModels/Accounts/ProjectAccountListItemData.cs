/*
 * Holds an account id with a project number, account name, mailing city and contact full name; the
 * id is non-nullable and starts as Guid.Empty.
 */
using System;
namespace TorveDor.Account.DataModels.Accounts
{
    public class ProjectAccountListItemData
    {
        #region Public Properties

        public Guid AccountID { get; set; }
        public string ProjectNumber { get; set; }
        public string AccountName { get; set; }
        public string MailingCity { get; set; }
        public string ContactFullName { get; set; }
        #endregion
    }
}
