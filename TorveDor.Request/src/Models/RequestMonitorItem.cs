/*
 * Gives the Parameters dictionary inherited from MonitorItem typed accessors for a request
 * monitor: resource, account, request type, an entity name, value and display value, and a project
 * id. Each getter looks up its MonitorParameters key and falls back to a default when the key is
 * absent. Each setter replaces or adds the entry, so properties may be set in any order. Integers
 * are read back by parsing the stored value's text, and strings by calling ToString. SummaryDetail
 * is a plain auto-property and is not kept in Parameters.
 */
using CyveTix.App.Models;

namespace TorveDor.Request.Models
{
    public class RequestMonitorItem : MonitorItem
    {
        public int ResourceId
        {
            get {
                // A missing key gives 0, while a key holding null or non-numeric text makes
                // int.Parse throw.
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                    return int.Parse(Parameters[MonitorParameters.Resource]?.ToString());
                else
                    return 0;
            }
            set {
                // Stores the boxed int, which the getter later turns back into text to parse.
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                    Parameters[MonitorParameters.Resource] = value;
                else
                    Parameters.Add(MonitorParameters.Resource, value);
            }
        }
        public int AccountId
        {
            get
            {
                // TryParse means a null or non-numeric stored value gives 0 instead of throwing,
                // so stored "12" gives 12 while stored "x" gives 0.
                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                {
                    int.TryParse(Parameters[MonitorParameters.AccountId]?.ToString(), out var result);
                    return result;
                }
                return 0;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                    Parameters[MonitorParameters.AccountId] = value;
                else
                    Parameters.Add(MonitorParameters.AccountId, value);
            }
        }
        public int RequestType { 
            get {
                // A missing key gives -1, which stays distinct from a stored 0; a stored null or
                // non-number throws from int.Parse.
                if (Parameters.ContainsKey(MonitorParameters.RequestType))
                    return int.Parse(Parameters[MonitorParameters.RequestType]?.ToString());
                else
                    return -1;
            }
            set {
                if (Parameters.ContainsKey(MonitorParameters.RequestType))
                    Parameters[MonitorParameters.RequestType] = value;
                else
                    Parameters.Add(MonitorParameters.RequestType, value);
            }
        }
        public string EntityName
        {
            get
            {
                // A missing key gives an empty string, while a stored null gives null;
                // EntityValue, EntityDisplayValue and ProjectId read the same way.
                if (Parameters.ContainsKey(MonitorParameters.EntityName))
                    return Parameters[MonitorParameters.EntityName]?.ToString();
                else
                    return "";
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.EntityName))
                    Parameters[MonitorParameters.EntityName] = value;
                else
                    Parameters.Add(MonitorParameters.EntityName, value);
            }
        }
        public string EntityValue
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.EntityValue))
                    return Parameters[MonitorParameters.EntityValue]?.ToString();
                else
                    return "";
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.EntityValue))
                    Parameters[MonitorParameters.EntityValue] = value;
                else
                    Parameters.Add(MonitorParameters.EntityValue, value);
            }
        }
        public string EntityDisplayValue
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.EntityDisplayValue))
                    return Parameters[MonitorParameters.EntityDisplayValue]?.ToString();
                else
                    return "";
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.EntityDisplayValue))
                    Parameters[MonitorParameters.EntityDisplayValue] = value;
                else
                    Parameters.Add(MonitorParameters.EntityDisplayValue, value);
            }
        }
        public string ProjectId
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.ProjectID))
                    return Parameters[MonitorParameters.ProjectID]?.ToString();
                else
                    return string.Empty;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.ProjectID))
                    Parameters[MonitorParameters.ProjectID] = value;
                else
                    Parameters.Add(MonitorParameters.ProjectID, value);
            }
        }
        public bool SummaryDetail { get; set; }
    }
}
