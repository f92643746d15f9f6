/*
 * Keeps the settings for one opportunity's contacts as typed views over the inherited Parameters
 * dictionary: the opportunity number and its description, each under its own MonitorParameters
 * key. Each getter returns a fallback when its key is missing, and each setter adds the key once
 * and overwrites it on later sets, so repeated sets never add the same key twice. The number is
 * read back by parsing the stored value's text, so a stored string such as "42" also reads as 42.
 */
using CyveTix.App.Models;

namespace TorveDor.Opportunity.Models
{
    /// <summary>
    /// Monitor settings for an opportunity's contacts, kept in Parameters.
    /// </summary>
    public class OpportunityContactsMonitorItem : MonitorItem
    {
        public int OpportunityId
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.OpportunityID))
                {
                    // 0 when absent; a key present with a null or non-numeric value makes
                    // int.Parse throw.
                    return int.Parse(Parameters[MonitorParameters.OpportunityID]?.ToString());
                }
                return default;
            }

            // Stores the int itself; the getter's parse still round-trips it, e.g. 42 is stored,
            // read as "42" and parsed back to 42.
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
        /// Empty string when no description is stored.
        /// </summary>
        public string OpportunityDescription
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.OpportunityDescription))
                {
                    // A key present with a null value yields null here, not the empty string used
                    // for a missing key.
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
    }
}
