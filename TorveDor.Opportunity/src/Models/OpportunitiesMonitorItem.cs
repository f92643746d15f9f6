/*
 * Typed accessors over the MonitorItem Parameters dictionary for an opportunities monitor. Each
 * getter returns a default when its key has not been set. Each setter overwrites an existing entry
 * or adds a new one, so assigning twice never hits a duplicate key. Values are stored boxed, and
 * the getters cast or parse them back, so each key should only be written through its property.
 */
using CyveTix.App.Models;
using TorveDor.Opportunity.Helpers;
using System;

namespace TorveDor.Opportunity.Models
{
    public class OpportunitiesMonitorItem : MonitorItem
    {
        /// <summary>
        /// Determines if we're showing open(upcoming) (default) or closed(history) opportunities
        /// </summary>
        public OpportunityStatus OpportunityGroupType
        {
            // Unboxes the stored value straight to OpportunityStatus, relying on the setter having
            // stored that enum.
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.OpportunityGroupType))
                {
                    return (OpportunityStatus)Parameters[MonitorParameters.OpportunityGroupType];
                }
                else
                {
                    return OpportunityStatus.Open;
                }
            }

            set
            {
                if (Parameters.ContainsKey(MonitorParameters.OpportunityGroupType))
                {
                    Parameters[MonitorParameters.OpportunityGroupType] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.OpportunityGroupType, value);
                }
            }
        }

        public Guid AccountId
        {
            // Guid.Empty is the no-account value; the cast needs a boxed Guid, which is what the
            // setter stores.
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                {
                    return (Guid)Parameters[MonitorParameters.AccountId];
                }
                else
                {
                    return Guid.Empty;
                }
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

        public int Resource
        {
            // Converts through text so both int and string entries parse: a stored 15 or "15"
            // reads as 15. An unset key gives default, which is 0.
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                {
                    return int.Parse(Parameters[MonitorParameters.Resource]?.ToString());
                }
                return default;
            }

            set
            {
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                {
                    Parameters[MonitorParameters.Resource] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.Resource, value);
                }
            }
        }
    }
}
