/*
 * Exposes typed properties over the Parameters dictionary inherited from MonitorItem, each keyed
 * by a MonitorParameters entry. Every getter checks for its key first and returns a default when
 * the key is absent. Every setter overwrites an existing entry or adds a new one, so the
 * properties can be assigned in any order. Values are stored as objects, and getters turn them
 * back into typed values by parsing their text or by casting.
 */
using System;
using CyveTix.App.Models;

namespace TorveDor.Request.Models
{
    public class CalendarMonitorItem : MonitorItem
    {
        public int Resource { 
            get {
                // Parses the stored value's text, so a missing key gives 0, while a key holding
                // null or non-numeric text makes int.Parse throw.
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                    return int.Parse(Parameters[MonitorParameters.Resource]?.ToString());
                else
                    return 0;
            }
            set {
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                    Parameters[MonitorParameters.Resource] = value;
                else
                    Parameters.Add(MonitorParameters.Resource, value);
            }
        }

        public DateTime? Date
        {
            get
            {
                // A missing key defaults to today, a key holding null returns null, and any other
                // value is parsed from its ToString text.
                if (Parameters.ContainsKey(MonitorParameters.Date))
                    return Parameters[MonitorParameters.Date] == null ? (DateTime?)null : DateTime.Parse(Parameters[MonitorParameters.Date].ToString());
                else
                    return DateTime.Today;
            }
            set
            {
                // Setting null stores a null value, and the next read then returns null.
                if (Parameters.ContainsKey(MonitorParameters.Date))
                    Parameters[MonitorParameters.Date] = value;
                else
                    Parameters.Add(MonitorParameters.Date, value);
            }
        }

        public string PersonName
        {
            get
            {
                // A missing key gives an empty string, while a stored null gives null.
                if (Parameters.ContainsKey(MonitorParameters.PersonName))
                    return Parameters[MonitorParameters.PersonName]?.ToString();
                else
                    return string.Empty;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.PersonName))
                    Parameters[MonitorParameters.PersonName] = value;
                else
                    Parameters.Add(MonitorParameters.PersonName, value);
            }
        }

        public int? PersonId
        {
            get
            {
                // Unboxes instead of parsing, so the stored value must be an int or null; a value
                // of any other type throws InvalidCastException.
                if (Parameters.ContainsKey(MonitorParameters.PersonId))
                    return (int?)Parameters[MonitorParameters.PersonId];
                else
                    return null;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.PersonId))
                    Parameters[MonitorParameters.PersonId] = value;
                else
                    Parameters.Add(MonitorParameters.PersonId, value);
            }
        }
    }
}
