/*
 * Exposes typed team values over the Parameters dictionary inherited from MonitorItem, so the
 * values travel wherever that dictionary is stored or passed. Each property follows one pattern:
 * the getter reads its key if present and converts it, and the setter overwrites an existing key
 * or adds a new one. Numbers are stored boxed as ints but read back by parsing their string form,
 * so a value stored as the text "12" also reads as 12.
 */
using CyveTix.App.Models;

namespace TorveDor.Employee.Models
{
    public class TeamMonitorItem : MonitorItem
    {
        public int ResourceId
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                {
                    // The value is parsed from its string form; a stored null gives a null string,
                    // which int.Parse rejects with an ArgumentNullException.
                    return int.Parse(Parameters[MonitorParameters.Resource]?.ToString());
                }
                // A missing key reads as 0, the same as a stored 0.
                return 0;
            }
            set
            {
                // Add is only reached when the key is absent, so it never meets an existing entry.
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

        public int? ManagerId
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.ManagerId))
                {
                    var managerId = Parameters[MonitorParameters.ManagerId]?.ToString();
                    // A null or empty stored value reads as null, so setting null and reading it
                    // back yields null rather than throwing.
                    return string.IsNullOrEmpty(managerId) ? (int?)null : int.Parse(managerId);
                }
                // A missing key reads as 0, not null, so an absent manager id and a stored null
                // give different results.
                return 0;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.ManagerId))
                {
                    Parameters[MonitorParameters.ManagerId] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.ManagerId, value);
                }
            }
        }

        public int SubordinateCount
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.SubordinateCount))
                {
                    // The value is parsed like ResourceId, so it needs a numeric string form.
                    return int.Parse(Parameters[MonitorParameters.SubordinateCount]?.ToString());
                }
                return 0;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.SubordinateCount))
                {
                    Parameters[MonitorParameters.SubordinateCount] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.SubordinateCount, value);
                }
            }
        }

        public string ManagerFullName
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.ManagerFullName))
                {
                    // A stored null reads as an empty string, as does a missing key, so this
                    // getter never returns null.
                    return Parameters[MonitorParameters.ManagerFullName]?.ToString() ?? string.Empty;
                }
                return string.Empty;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.ManagerFullName))
                {
                    Parameters[MonitorParameters.ManagerFullName] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.ManagerFullName, value);
                }
            }
        }

        public string ManagerJobTitle
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.ManagerJobTitle))
                {
                    // Like ManagerFullName, a null or missing value comes back as an empty string.
                    return Parameters[MonitorParameters.ManagerJobTitle]?.ToString() ?? string.Empty;
                }
                return string.Empty;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.ManagerJobTitle))
                {
                    Parameters[MonitorParameters.ManagerJobTitle] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.ManagerJobTitle, value);
                }
            }
        }
    }
}
