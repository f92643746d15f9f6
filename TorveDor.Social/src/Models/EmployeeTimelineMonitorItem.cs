namespace TorveDor.Social.Models
{
    using CyveTix.App.Models;

    /// <summary>
    /// Employee timeline monitor item.
    /// </summary>
    public class EmployeeTimelineMonitorItem : BaseTimelineMonitorItem
    {
        /// <summary>
        /// Gets the entity type.
        /// </summary>
        /// <value>The type of the entity.</value>
        public override EntityType EntityType
        {
            get
            {
                // This item reports the employee entity type, so anything that branches on
                // EntityType can tell it apart from the project monitor item.
                return EntityType.Employee;
            }
        }

        /// <summary>
        /// Gets or sets the id of the person.
        /// </summary>
        /// <value>The id of the person.</value>
        public int? PersonId
        {
            get
            {
                if (this.Parameters.ContainsKey(MonitorParameters.PersonId))
                {
                    // A stored null or a missing key both read as a null id.
                    if (this.Parameters[MonitorParameters.PersonId] == null)
                    {
                        return null;
                    }
                    else
                    {
                        // Unboxing needs the stored value to be a boxed int exactly; a long,
                        // string or other numeric type throws InvalidCastException here.
                        return (int)this.Parameters[MonitorParameters.PersonId];
                    }
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Replace when the key exists and add otherwise, since Add would throw on a
                // duplicate key; a null value is stored as the key holding null.
                if (this.Parameters.ContainsKey(MonitorParameters.PersonId))
                {
                    this.Parameters[MonitorParameters.PersonId] = value;
                }
                else
                {
                    this.Parameters.Add(MonitorParameters.PersonId, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the person.
        /// </summary>
        /// <value>The name of the person.</value>
        public string PersonName
        {
            get
            {
                if (this.Parameters.ContainsKey(MonitorParameters.PersonName))
                {
                    return this.Parameters[MonitorParameters.PersonName]?.ToString();
                }
                else
                {
                    // A missing name reads as an empty string, while a stored null reads as null.
                    return string.Empty;
                }
            }
            set
            {
                if (this.Parameters.ContainsKey(MonitorParameters.PersonName))
                {
                    this.Parameters[MonitorParameters.PersonName] = value;
                }
                else
                {
                    this.Parameters.Add(MonitorParameters.PersonName, value);
                }
            }
        }
    }
}
