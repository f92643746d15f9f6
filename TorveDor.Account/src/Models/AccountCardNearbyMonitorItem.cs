/*
 * Typed getters and setters over fixed keys in the inherited Parameters collection. Each getter
 * returns null when its key is absent, and each setter overwrites an existing key or adds it, so a
 * property reads back what it last wrote.
 */
using CyveTix.App.Models;
using System;

namespace TorveDor.Account.Models
{
    /// <summary>
    /// Nearby-account card item holding an id, name and type description in Parameters rather than
    /// a full Account object.
    /// </summary>
    public class AccountCardNearbyMonitorItem : MonitorItem
    {
        public Guid? AccountId
        {
            get
            {
                // The stored value is turned back into a Guid by parsing its string form. A Guid
                // written by the setter round-trips this way, but any other entry under this key
                // that is not a Guid string makes Guid.Parse throw.
                if (Parameters.ContainsKey(MonitorParameters.AccountId) && Parameters[MonitorParameters.AccountId] != null)
                    return Guid.Parse(Parameters[MonitorParameters.AccountId].ToString());

                return null;
            }
            set
            {
                // Assigning null stores a null entry instead of removing the key; reads of
                // AccountId treat that entry as absent.
                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                    Parameters[MonitorParameters.AccountId] = value;
                else
                    Parameters.Add(MonitorParameters.AccountId, value);
            }
        }
        public string AccountName
        {
            get
            {
                // A key holding null returns null through ?.ToString. Any other object is returned
                // as its string form.
                if (Parameters.ContainsKey(MonitorParameters.AccountName))
                    return Parameters[MonitorParameters.AccountName]?.ToString();

                return null;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountName))
                    Parameters[MonitorParameters.AccountName] = value;
                else
                    Parameters.Add(MonitorParameters.AccountName, value);
            }
        }
        public string AccountTypeDescription
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountTypeDescription))
                    return Parameters[MonitorParameters.AccountTypeDescription]?.ToString();

                return null;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountTypeDescription))
                    Parameters[MonitorParameters.AccountTypeDescription] = value;
                else
                    Parameters.Add(MonitorParameters.AccountTypeDescription, value);
            }
        }

        public AccountCardNearbyMonitorItem() : base() { }
    }
}
