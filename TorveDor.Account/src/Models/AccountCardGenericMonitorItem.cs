/*
 * Holds an Account inside the inherited Parameters collection under the
 * MonitorParameters.AccountObject key and exposes it as a typed property.
 */
using CyveTix.App.Models;
using TorveDor.Account.Accounts;

namespace TorveDor.Account.Models
{
    public class AccountCardGenericMonitorItem : MonitorItem
    {
        public AccountCardGenericMonitorItem() : base() { }

        public TorveDor.Account.Accounts.Account Account
        {
            get
            {
                // The as cast returns null both when the key is absent and when the stored object
                // is not an Account.
                if (Parameters.ContainsKey(MonitorParameters.AccountObject))
                    return Parameters[MonitorParameters.AccountObject] as TorveDor.Account.Accounts.Account;

                return null;
            }
            set
            {
                // The setter either overwrites or adds, so assigning null stores a null under the
                // key instead of removing it.
                if (Parameters.ContainsKey(MonitorParameters.AccountObject))
                    Parameters[MonitorParameters.AccountObject] = value;
                else
                    Parameters.Add(MonitorParameters.AccountObject, value);
            }
        }
    }
}
