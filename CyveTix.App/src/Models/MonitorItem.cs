/*
 * Defines the key names used in MonitorItem.Parameters, and MonitorItem itself. A MonitorItem
 * describes one monitor entry: caption, term id, icon stream, target view-model type, analytics
 * event, screen name, visibility, minimum server version, identifier and a string-keyed bag of
 * extra values.
 */
using System;

namespace CyveTix.App.Models
{
    /// <summary>
    /// Key names for MonitorItem.Parameters. The receiving side reads values by these calvetro
    /// strings, so renaming a value breaks that lookup. MemberId maps to "MemberID" while ProjectId
    /// keeps "ProjectId", and the two keys are distinct.
    /// </summary>
    public static class MonitorParameters
    {
        /// <summary>
        /// The fields are static readonly rather than const, so callers read their values at run
        /// time instead of compiling them in. Note that Resource stores the key ResId, not its own
        /// field name.
        /// </summary>
        public static readonly string Resource = "ResId";
        public static readonly string AccountId = "AccountId";
        public static readonly string AccountName = "AccountName";
        public static readonly string RequestType = "RequestType";
        public static readonly string EntityName = "EntityName";
        public static readonly string EntityValue = "EntityValue";
        public static readonly string EntityDisplayValue = "EntityDisplayValue";
        public static readonly string SubordinateCount = "SubordinateCount";
        public static readonly string ManagerId = "ManagerId";
        public static readonly string ManagerFullName = "ManagerFullName";
        public static readonly string ManagerJobTitle = "ManagerJobTitle";
        public static readonly string Date = "Date";
        public static readonly string PersonName = "PersonName";
        public static readonly string PersonId = "PersonId";
        public static readonly string AccountObject = "AccountObject";
        public static readonly string ContactObject = "ContactObject";
        public static readonly string ContactId = "ContactId";
        public static readonly string SearchTerm = "SearchTerm";
        public static readonly string AccountTypeDescription = "AccountTypeDescription";
        public static readonly string DocumentTypeID = "DocumentTypeID";
        public static readonly string DocumentTypeDescription = "DocumentTypeDescription";
        public static readonly string OpportunityGroupType = "OpportunityGroupType";
        public static readonly string IsAccount = "IsAccount";
        public static readonly string OpportunityID = "OpportunityID";
        public static readonly string OpportunityDescription = "OpportunityDescription";
        /// <summary>
        /// ProjectID and ProjectId differ only in letter case. The dictionary uses the default
        /// case-sensitive comparer, so they are two separate keys.
        /// </summary>
        public static readonly string ProjectID = "ProjectID";
        public static readonly string ProjectName = "ProjectName";
        public static readonly string ProjectDescription = "ProjectDescription";
        public static readonly string MemberId = "MemberID";
        public static readonly string ProjectId = "ProjectId";
        public static readonly string ItemCode = "ItemCode";
    }

    public class MonitorItem
    {
        /// <summary>
        /// Parameters starts as an empty dictionary, so callers can add values without a null
        /// check. The public setter can still replace it, including with null.
        /// </summary>
        public MonitorItem()
        {
            Parameters = new System.Collections.Generic.Dictionary<string, Object>();
        }

        #region Public properties

        public double? MinimumServerVersion
        {
            get;
            set;
        }
        
        public string Caption
        {
            get;
            set;
        }

        public string TermId
        {
            get;
            set;
        }

        /// <summary>
        /// The item only holds the stream reference; nothing here opens, rewinds or disposes it.
        /// </summary>
        public System.IO.Stream Icon
        {
            get;
            set;
        }

        public Type ViewModelType
        {
            get;
            set;
        }

        public string AnalyticsEvent
        {
            get;
            set;
        }

        public string ScreenName
        {
            get;
            set;
        }

        public bool IsHidden
        {
            get;
            set;
        }

        /// <summary>
        /// Lookups use the default ordinal, case-sensitive comparer, so keys must match the
        /// MonitorParameters strings exactly.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, Object> Parameters
        {
            get;
            set;
        }

        #endregion

        public string Identifier
        {
            get;
            set;
        }
    }
}
