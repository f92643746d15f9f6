/*
 * Stores a Contact in the inherited Parameters collection under MonitorParameters.ContactObject
 * and exposes it as a typed property.
 */
using CyveTix.App.Models;
using TorveDor.Account.Models.Contacts;

namespace TorveDor.Account.Models
{
    public class ContactCardInfoMonitorItem : MonitorItem
    {
        public Contact Contact
        {
            get
            {
                // A missing key or a value of another type both read as null.
                if (Parameters.ContainsKey(MonitorParameters.ContactObject))
                    return Parameters[MonitorParameters.ContactObject] as Contact;

                return null;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.ContactObject))
                    Parameters[MonitorParameters.ContactObject] = value;
                else
                    Parameters.Add(MonitorParameters.ContactObject, value);
            }
        }


        public ContactCardInfoMonitorItem() : base() { }
    }
}
