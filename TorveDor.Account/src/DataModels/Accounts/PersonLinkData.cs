/*
 * Links one account and contact by their nullable ids, with the account name, a type code, its
 * description and a job description.
 */
using System;
namespace TorveDor.Account.DataModels.Accounts
{
    public class PersonLinkData
    {
        #region Properties

        public string AccountName { get; set; }
        public Guid? AccountID { get; set; }
        public Guid? ContactID { get; set; }
        public string Type { get; set; }
        public string TypeDescription { get; set; }
        public string JobDescription { get; set; }
        #endregion

    }
}
