/*
 * Exposes the ProjectID entry of the inherited MonitorItem Parameters dictionary as a typed string
 * property.
 */
using CyveTix.App.Models;


namespace TorveDor.Project.Models
{
    public class MemberMonitorItem : MonitorItem
    {
        public string ProjectID
        {
            // A missing key reads as an empty string; a key holding null makes ToString throw.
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
    }
}
