using CyveTix.App.Models;

namespace TorveDor.Project.Models
{
    /// <summary>
    /// Monitor entry that keeps the resource, project id and person name in Parameters.
    /// </summary>
    public class ProjectMonitorItem : MonitorItem
    {
        public int? Resource
        {
            // A missing key gives null. A stored value that is not numeric makes int.Parse throw,
            // and so does a null value.
            get => Parameters.ContainsKey(MonitorParameters.Resource) ? int.Parse(Parameters[MonitorParameters.Resource]?.ToString()) : default(int?);
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                {
                    // Setting null stores null, and the getter then throws on the null value.
                    Parameters[MonitorParameters.Resource] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.Resource, value);
                }
            }
        }

        public string ProjectID
        {
            get => Parameters.ContainsKey(MonitorParameters.ProjectID) ? Parameters[MonitorParameters.ProjectID].ToString() : string.Empty;
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.ProjectID))
                {
                    Parameters[MonitorParameters.ProjectID] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.ProjectID, value);
                }
            }
        }

        public string PersonName
        {
            // A missing key and a null value both give an empty string or null without throwing,
            // unlike ProjectID.
            get => Parameters.ContainsKey(MonitorParameters.PersonName) ? Parameters[MonitorParameters.PersonName]?.ToString() : string.Empty;
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.PersonName))
                {
                    Parameters[MonitorParameters.PersonName] = value;
                }
                else
                {
                    Parameters.Add(MonitorParameters.PersonName, value);
                }
            }
        }
    }
}
