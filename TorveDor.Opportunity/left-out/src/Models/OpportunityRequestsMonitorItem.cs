/*
 * Typed accessors over the MonitorItem Parameters dictionary for a monitor tied to one opportunity
 * and its account. Every property follows the same pattern. The getter checks the key and returns
 * a default when it is absent. The setter overwrites an existing entry or adds one, so values can
 * be set in any order and more than once.
 */
using CyveTix.App.Models;
using System;

namespace TorveDor.Opportunity.Models
{
    public class OpportunityRequestsMonitorItem : MonitorItem
    {
        /// <summary>
        /// Parsed from the stored value's text, so int 7 or string "7" both read as 7; an unset key
        /// reads as 0.
        /// </summary>
        public int OpportunityId
        {
            get
            {
                return Parameters.ContainsKey(MonitorParameters.OpportunityID) ? int.Parse($"{Parameters[MonitorParameters.OpportunityID]}") : 0;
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
        /// Unset reads as an empty string, while an unset AccountName reads as null; callers
        /// testing for no value must check the matching case.
        /// </summary>
        public string OpportunityDescription 
        { 
            get
            {
                return Parameters.ContainsKey(MonitorParameters.OpportunityDescription) ? Parameters[MonitorParameters.OpportunityDescription].ToString() : string.Empty;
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
        /// The stored value must be a boxed Guid, which the setter ensures; unset reads as
        /// Guid.Empty.
        /// </summary>
        public Guid AccountId
        {
            get
            {
                return Parameters.ContainsKey(MonitorParameters.AccountId) ? (Guid)Parameters[MonitorParameters.AccountId] : Guid.Empty;
            }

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

        public string AccountName
        {
            get
            {
                return Parameters.ContainsKey(MonitorParameters.AccountName) ? Parameters[MonitorParameters.AccountName].ToString() : null;
            }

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
