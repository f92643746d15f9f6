/*
 * Keeps the settings for listing one opportunity's requests in the inherited Parameters
 * dictionary: the opportunity's number and description plus an account id and name. Every property
 * pairs a getter that returns a fallback when its MonitorParameters key is missing with a setter
 * that adds the key once and overwrites it on later sets. The fallbacks differ: 0 for the number,
 * empty string for the description, Guid.Empty for the account id and null for the account name.
 * The number is read by parsing the stored value's text, while the account id is read by a direct
 * cast, so that entry must hold a Guid rather than its string form.
 */
using CyveTix.App.Models;
using System;

namespace TorveDor.Opportunity.Models
{
    /// <summary>
    /// Monitor settings for an opportunity's requests, with its account.
    /// </summary>
    public class OpportunityRequestsMonitorItem : MonitorItem
    {
        public int OpportunityId
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.OpportunityID))
                {
                    // 0 when absent; a null or non-numeric stored value makes int.Parse throw.
                    return int.Parse(Parameters[MonitorParameters.OpportunityID]?.ToString());
                }
                return default;
            }

            set
            {
                if (Parameters.ContainsKey(MonitorParameters.OpportunityID))
                {
                    Parameters[MonitorParameters.OpportunityID] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.OpportunityID, value);
                }
            }
        }

        /// <summary>
        /// Returns the empty string for a missing key but null for a key that holds null.
        /// </summary>
        public string OpportunityDescription
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.OpportunityDescription))
                {
                    return Parameters[MonitorParameters.OpportunityDescription]?.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                if (Parameters.ContainsKey(MonitorParameters.OpportunityDescription))
                {
                    Parameters[MonitorParameters.OpportunityDescription] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.OpportunityDescription, value);
                }
            }
        }

        /// <summary>
        /// Guid.Empty when no account is stored.
        /// </summary>
        public Guid AccountId
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                {
                    // The stored value must be a Guid, or the cast throws.
                    return (Guid)Parameters[MonitorParameters.AccountId];
                }
                else
                {
                    return Guid.Empty;
                }
            }

            // The setter stores a Guid, so the getter's cast always succeeds for values written
            // through this property.
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                {
                    Parameters[MonitorParameters.AccountId] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.AccountId, value);
                }
            }
        }

        /// <summary>
        /// Unlike the description, this returns null rather than empty when absent.
        /// </summary>
        public string AccountName
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountName))
                {
                    return Parameters[MonitorParameters.AccountName]?.ToString();
                }
                else
                {
                    return null;
                }
            }

            // Setting null keeps the key with a null value, and the getter then returns null, the
            // same as for a missing key.
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountName))
                {
                    Parameters[MonitorParameters.AccountName] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.AccountName, value);
                }
            }
        }
    }
}
