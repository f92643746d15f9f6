using CyveTix.App.Models;
using System;

namespace TorveDor.Account.Models
{
    /// <summary>
    /// Card item for the links of a natural person; the person's id is kept in Parameters.
    /// </summary>
    public class PersonLinksMonitorItem : MonitorItem
    {
        public Guid PersonId
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.PersonId) && Parameters[MonitorParameters.PersonId] != null)
                    return Guid.Parse(Parameters[MonitorParameters.PersonId].ToString());

                return Guid.Empty;
            }
        }

        public PersonLinksMonitorItem() : base() { }
    }
}
