/*
 * Stores a Contact in the inherited Parameters collection under MonitorParameters.ContactObject
 * and exposes it as a typed property.
 */
using CyveTix.App.Models;
using TorveDor.Account.Models.Contacts;

namespace TorveDor.Account.Models
{
    public class ContactCardSocialMonitorItem : MonitorItem
    {
        public Contact Contact
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.ContactObject))
                    return Parameters[MonitorParameters.ContactObject] as Contact;

                return null;
            }
            set
            {
                // The setter overwrites an existing entry or adds a new one, so assigning null
                // keeps the key with a null value.
                if (Parameters.ContainsKey(MonitorParameters.ContactObject))
                    Parameters[MonitorParameters.ContactObject] = value;
                else
                    Parameters.Add(MonitorParameters.ContactObject, value);
            }
        }

        public ContactCardSocialMonitorItem() : base() { }
    }
}
