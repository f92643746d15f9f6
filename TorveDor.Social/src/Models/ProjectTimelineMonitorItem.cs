/*
 * Exposes project timeline data as typed properties over the inherited Parameters collection,
 * where each value is stored under a key and read back by lookup. The getters return null or an
 * empty string for a missing key or a null value instead of failing. The ProjectId and ProjectName
 * setters write to the same collection.
 */
namespace TorveDor.Social.Models
{
    using System.Collections.Generic;

    using CyveTix.App.Models;

    /// <summary>
    /// Project timeline monitor item.
    /// </summary>
    public class ProjectTimelineMonitorItem : BaseTimelineMonitorItem
    {
        /// <summary>
        /// Gets the entity type.
        /// </summary>
        /// <value>The type of the entity.</value>
        public override EntityType EntityType
        {
            get
            {
                // Reports the project entity type, so code that branches on EntityType can tell
                // this item apart from the employee one.
                return EntityType.Project;
            }
        }

        /// <summary>
        /// Gets or sets the receivers list.
        /// </summary>
        /// <value>The receivers.</value>
        public List<SocialReceiver> Receivers
        {
            get
            {
                if (this.Parameters.ContainsKey("Receivers"))
                {
                    var receiversObject = this.Parameters["Receivers"];

                    if (receiversObject != null)
                    {
                        // The as cast gives null instead of throwing when the stored object is not
                        // a List<SocialReceiver>.
                        return receiversObject as List<SocialReceiver>;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            
            set
            {
               
            }
        }

        /// <summary>
        /// Gets or sets the project id.
        /// </summary>
        /// <value>The project id.</value>
        public string ProjectId
        {
            get
            {
                if (this.Parameters.ContainsKey(MonitorParameters.ProjectID))
                {
                    // Any stored object is turned into text with ToString, so an int 42 comes back
                    // as "42", while a null entry stays null.
                    return this.Parameters[MonitorParameters.ProjectID]?.ToString();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Checking for the key first means Add is only reached for a new key, and an
                // existing entry is overwritten.
                if (this.Parameters.ContainsKey(MonitorParameters.ProjectID))
                {
                    this.Parameters[MonitorParameters.ProjectID] = value;
                }
                else
                {
                    this.Parameters.Add(MonitorParameters.ProjectID, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        /// <value>The name of the project.</value>
        public string ProjectName
        {
            get
            {
                if (this.Parameters.ContainsKey(MonitorParameters.ProjectName))
                {
                    return this.Parameters[MonitorParameters.ProjectName]?.ToString();
                }
                else
                {
                    // Unlike ProjectId, a missing name gives an empty string rather than null.
                    return string.Empty;
                }
            }
            set
            {
                if (this.Parameters.ContainsKey(MonitorParameters.ProjectName))
                {
                    this.Parameters[MonitorParameters.ProjectName] = value;
                }
                else
                {
                    this.Parameters.Add(MonitorParameters.ProjectName, value);
                }
            }
        }
    }
}
