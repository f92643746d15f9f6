/*
 * Keeps an Account and a project id in the inherited Parameters collection under MonitorParameters
 * keys, with typed get/set wrappers for each.
 */
using CyveTix.App.Models;
using TorveDor.Account.Accounts;

namespace TorveDor.Account.Models
{
    public class AccountCardInfoMonitorItem : MonitorItem
    {
        public TorveDor.Account.Accounts.Account Account
        {
            get
            {
                // The getter returns null when the key is missing or the stored value is not an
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

        public string ProjectId
        {
            get
            {
                // A missing key gives string.Empty, but a key that holds null gives null through
                // ?.ToString(). Any other stored object is returned as its ToString() text.
                if (Parameters.ContainsKey(MonitorParameters.ProjectID))
                    return Parameters[MonitorParameters.ProjectID]?.ToString();

                return string.Empty;
            }
            set
            {
                // The setter stores the string itself, so a later read returns the same text.
                if (Parameters.ContainsKey(MonitorParameters.ProjectID))
                    Parameters[MonitorParameters.ProjectID] = value;
                else
                    Parameters.Add(MonitorParameters.ProjectID, value);
            }
        }

        public AccountCardInfoMonitorItem() : base() { }
    }
}
