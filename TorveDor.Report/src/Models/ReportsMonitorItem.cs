/*
 * Exposes an account id and an account flag as typed properties that are stored in the inherited
 * Parameters dictionary under MonitorParameters keys. A getter falls back to a default when its
 * key is absent. A setter updates the entry in place or adds it, so each key appears at most once.
 */
using System;
using CyveTix.App.Models;

namespace TorveDor.Report.Models
{
    /// <summary>
    /// Reports monitor item
    /// </summary>
    /// <seealso cref="CyveTix.App.Models.MonitorItem" />
    public class ReportsMonitorItem : MonitorItem
    {
        /// <inheritdoc />
        public Guid AccountId
        {
            get
            {
                // A missing key reads as Guid.Empty, which ReportsViewModel treats as no account
                // when it builds report URLs and sizes the title bar.
                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                    return (Guid)Parameters[MonitorParameters.AccountId];

                return Guid.Empty;
            }
            set
            {
                // The entry is updated in place when the key exists and added otherwise, so Add is
                // never called for a key that is already present.
                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                    Parameters[MonitorParameters.AccountId] = value;
                else
                    Parameters.Add(MonitorParameters.AccountId, value);
            }
        }
        /// <inheritdoc />
        public bool IsAccount
        {
            get
            {
                // A missing flag reads as false, so a fresh item is treated as the main-menu
                // report list.
                if (Parameters.ContainsKey(MonitorParameters.IsAccount))
                    return (bool)Parameters[MonitorParameters.IsAccount];
                return false;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.IsAccount))
                    Parameters[MonitorParameters.IsAccount] = value;
                else
                    Parameters.Add(MonitorParameters.IsAccount, value);
            }
        }
    }
}
