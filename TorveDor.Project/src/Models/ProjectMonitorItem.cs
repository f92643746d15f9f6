/*
 * Gives typed access to three entries of the inherited MonitorItem Parameters dictionary: a
 * resource number, a project id and a person's name. Each setter adds the key when it is absent
 * and overwrites it otherwise, so setting a property twice never adds a duplicate key.
 */
using CyveTix.App.Models;

namespace TorveDor.Project.Models
{
    public class ProjectMonitorItem : MonitorItem
    {
        /// <summary>
        /// Values are stored boxed as int? and read back through text: 42 becomes "42" and is
        /// parsed back to 42.
        /// </summary>
        public int? Resource
        {
            // A missing key or a null value gives null. A stored value that is not numeric makes int.Parse throw.
            get => Parameters.ContainsKey(MonitorParameters.Resource) && Parameters[MonitorParameters.Resource] != null ? int.Parse(Parameters[MonitorParameters.Resource].ToString()) : default(int?);
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                {
                    // Setting null stores null, which the getter reads back as null.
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
            // Unlike PersonName, this getter has no null check, so a key holding null throws
            // instead of yielding null.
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
            // A missing key gives an empty string, while a key set to null gives null.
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
