/*
 * Gives typed access to entries in the Parameters map inherited from MonitorItem, each keyed by a
 * MonitorParameters constant. Every setter overwrites an existing key or adds it, so the key
 * exists after any set. Every getter returns a default when the key is absent (0, empty string,
 * Guid.Empty or null). Otherwise it turns the stored object into a string and parses it where a
 * number or Guid is needed. HideAddButton and SummaryDetailMode are ordinary properties kept
 * outside Parameters.
 */
using CyveTix.App.Models;
using System;

namespace TorveDor.Document.Models
{
    public class DocumentMonitorItem : MonitorItem
    {
        public int ResourceId
        {
            get
            {
                // The stored object goes through ToString and int.Parse, so both a boxed 42 and
                // the string "42" read as 42. A null value makes int.Parse throw
                // ArgumentNullException, and non-numeric text throws FormatException.
                if (Parameters.ContainsKey(MonitorParameters.Resource))                
                    return (int.Parse(Parameters[MonitorParameters.Resource]?.ToString()));
                return 0;

            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.Resource))
                    Parameters[MonitorParameters.Resource] = value;
                else Parameters.Add(MonitorParameters.Resource, value);
            }
        }

        public string ProjectId
        {
            get
            {
                // An absent key reads as an empty string, but a key holding null reads as null.
                if (Parameters.ContainsKey(MonitorParameters.ProjectID))
                    return (Parameters[MonitorParameters.ProjectID]?.ToString());
                else return string.Empty;

            }
            set
            {

                if (Parameters.ContainsKey(MonitorParameters.ProjectID))
                    Parameters[MonitorParameters.ProjectID] = value;
                else Parameters.Add(MonitorParameters.ProjectID, value);

            }
        }

        public int OpportunityId
        {
            get
            {
                // Parses the same way as ResourceId, with the same exceptions for a null or
                // non-numeric stored value.
                if (Parameters.ContainsKey(MonitorParameters.OpportunityID))
                    return int.Parse(Parameters[MonitorParameters.OpportunityID]?.ToString());
                return 0;
            }
            set
            {

                if (Parameters.ContainsKey(MonitorParameters.OpportunityID))
                    Parameters[MonitorParameters.OpportunityID] = value;
                else Parameters.Add(MonitorParameters.OpportunityID, value);

            }
        }

        public string OpportunityDescription
        {
            get
            {
                // There is no null check on the stored value here, so a key holding null throws
                // NullReferenceException. Only an absent key gives the empty string.
                if (Parameters.ContainsKey(MonitorParameters.OpportunityDescription))
                    return Parameters[MonitorParameters.OpportunityDescription].ToString();
                else return string.Empty;

            }
            set
            {

                if (Parameters.ContainsKey(MonitorParameters.OpportunityDescription))
                    Parameters[MonitorParameters.OpportunityDescription] = value;
                else Parameters.Add(MonitorParameters.OpportunityDescription, value);

            }
        }

        public Guid AccountId
        {
            get
            {
                // A Guid stored by the setter turns into its standard text through ToString and
                // parses back to the same Guid. A null value throws NullReferenceException, and
                // malformed text throws FormatException.
                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                    return Guid.Parse(Parameters[MonitorParameters.AccountId].ToString());
                else return Guid.Empty;

            }
            set
            {

                if (Parameters.ContainsKey(MonitorParameters.AccountId))
                    Parameters[MonitorParameters.AccountId] = value;
                else Parameters.Add(MonitorParameters.AccountId, value);

            }
        }

        public string AccountName
        {
            get
            {
                if (Parameters.ContainsKey(MonitorParameters.AccountName))
                    return Parameters[MonitorParameters.AccountName].ToString();
                else return string.Empty;

            }
            set
            {

                if (Parameters.ContainsKey(MonitorParameters.AccountName))
                    Parameters[MonitorParameters.AccountName] = value;
                else Parameters.Add(MonitorParameters.AccountName, value);

            }
        }


        public Guid ContactId
        {
            get
            {
                // Same conversion and failure cases as AccountId.
                if (Parameters.ContainsKey(MonitorParameters.ContactId))
                    return Guid.Parse(Parameters[MonitorParameters.ContactId].ToString());
                else return Guid.Empty;

            }
            set
            {

                if (Parameters.ContainsKey(MonitorParameters.ContactId))
                    Parameters[MonitorParameters.ContactId] = value;
                else Parameters.Add(MonitorParameters.ContactId, value);

            }
        }

        public int? DocumentTypeID
        {
            get
            {
                // There are three outcomes. An absent key or a null value gives null, and numeric
                // text gives its number. Unparsable text gives 0, because TryParse sets res to 0
                // on failure and overwrites the -1 start value, so "abc" reads as 0, not null or
                // -1.
                if (Parameters.ContainsKey(MonitorParameters.DocumentTypeID))
                {
                    if (Parameters[MonitorParameters.DocumentTypeID] == null)
                        return null;
                    int res = -1;
                    int.TryParse(Parameters[MonitorParameters.DocumentTypeID].ToString(), out res);
                    return res;
                }
                else return null;

            }
            set
            {

                // Setting null keeps the key with a null value, which the getter reads as null.
                if (Parameters.ContainsKey(MonitorParameters.DocumentTypeID))
                    Parameters[MonitorParameters.DocumentTypeID] = value;
                else Parameters.Add(MonitorParameters.DocumentTypeID, value);

            }
        }

        public string DocumentTypeDescription
        {
            get
            {
                // Like OpportunityDescription, a key holding null throws NullReferenceException,
                // and an absent key reads as empty.
                if (Parameters.ContainsKey(MonitorParameters.DocumentTypeDescription))
                    return Parameters[MonitorParameters.DocumentTypeDescription].ToString();
                else return string.Empty;

            }
            set
            {

                if (Parameters.ContainsKey(MonitorParameters.DocumentTypeDescription))
                    Parameters[MonitorParameters.DocumentTypeDescription] = value;
                else Parameters.Add(MonitorParameters.DocumentTypeDescription, value);

            }
        }

        public string ItemCode
        {
            get
            {
                // An absent key reads as an empty string, while a key holding null reads as null.
                if (Parameters.ContainsKey(MonitorParameters.ItemCode))
                    return Parameters[MonitorParameters.ItemCode]?.ToString();
                else
                    return string.Empty;
            }
            set
            {
                if (Parameters.ContainsKey(MonitorParameters.ItemCode))
                    Parameters[MonitorParameters.ItemCode] = value;
                else
                    Parameters.Add(MonitorParameters.ItemCode, value);
            }
        }

        /// <summary>
        /// This flag and SummaryDetailMode live only on this object and are not written into
        /// Parameters.
        /// </summary>
        public bool HideAddButton { get; set; }

        public bool SummaryDetailMode { get; set; }

    }
}
