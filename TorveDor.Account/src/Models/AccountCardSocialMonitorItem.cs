/*
 * Holds an Account in the inherited Parameters collection under MonitorParameters.AccountObject
 * and exposes it as a typed property.
 */
using CyveTix.App.Models;
using TorveDor.Account.Accounts;

namespace TorveDor.Account.Models
{
    public class AccountCardSocialMonitorItem : MonitorItem
    {
        public TorveDor.Account.Accounts.Account Account
        {
            get
            {
                // The getter returns null if the key is absent or the stored value is not an
                // Account.
                if (Parameters.ContainsKey(MonitorParameters.AccountObject))
                    return Parameters[MonitorParameters.AccountObject] as TorveDor.Account.Accounts.Account;

                return null;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountObject))
                    Parameters[MonitorParameters.AccountObject] = value;
                else
                    Parameters.Add(MonitorParameters.AccountObject, value);
            }
        }

        public AccountCardSocialMonitorItem() : base() { }
    }
}
