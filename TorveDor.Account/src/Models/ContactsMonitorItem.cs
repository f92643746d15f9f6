/*
 * Reads the account details of a contact card item from the inherited Parameters lookup, and
 * returns null whenever a key is absent or holds null.
 */
using CyveTix.App.Models;
using System;

namespace TorveDor.Account.Models
{
    /// <summary>
    /// Card item for the contact list; on an account card it carries the account in Parameters.
    /// </summary>
    public class ContactsMonitorItem : MonitorItem
    {
        public Guid? AccountId
        {
            get
            {
                // Guid.Parse runs on the stored value's text and throws if that text is not a
                // valid Guid, while a missing or null entry yields null.
                if (Parameters.ContainsKey(MonitorParameters.AccountId) && Parameters[MonitorParameters.AccountId] != null)
                    return Guid.Parse(Parameters[MonitorParameters.AccountId].ToString());

                return null;
            }
        }

        public string AccountName => Parameters.ContainsKey(MonitorParameters.AccountName) ? Parameters[MonitorParameters.AccountName]?.ToString() : null;

        public string AccountTypeDescription => Parameters.ContainsKey(MonitorParameters.AccountTypeDescription) ? Parameters[MonitorParameters.AccountTypeDescription]?.ToString() : null;

        public ContactsMonitorItem() : base() { }
    }
}
