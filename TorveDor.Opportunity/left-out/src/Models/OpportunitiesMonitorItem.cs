/*
 * Exposes typed views over the MonitorItem Parameters dictionary for an opportunities monitor: a
 * status grouping, an account and a resource number. Each getter returns a default when its key is
 * absent. Each setter replaces an existing entry or adds a new one, so setting a value twice never
 * hits a duplicate key.
 */
using CyveTix.App.Models;
using TorveDor.Opportunity.Helpers;
using System;

namespace TorveDor.Opportunity.Models
{
    public class OpportunitiesMonitorItem : MonitorItem
    {
        /// <summary>
        /// Defaults to Open when unset; the stored value is unboxed straight to the enum.
        /// </summary>
        public Enums.OpportunityStatus OpportunityGroupType
        {
            get
            {
                return Parameters.ContainsKey(MonitorParameters.OpportunityGroupType) ? (Enums.OpportunityStatus) Parameters[MonitorParameters.OpportunityGroupType] : Enums.OpportunityStatus.Open;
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

        /// <summary>
        /// Guid.Empty stands for no account. The stored value must be a boxed Guid, which the
        /// setter guarantees.
        /// </summary>
        public Guid AccountId
        {
            get
            {
                return Parameters.ContainsKey(MonitorParameters.AccountId) ? (Guid) Parameters[MonitorParameters.AccountId] : Guid.Empty;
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


        /// <summary>
        /// Read back through its text form, so a stored int 42 or string "42" both yield 42; an
        /// unset key yields 0.
        /// </summary>
        public int Resource
        {
            get
            {
                return Parameters.ContainsKey(MonitorParameters.Resource) ? int.Parse($"{Parameters[MonitorParameters.Resource]}") : 0;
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
