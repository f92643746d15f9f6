/*
 * Collects the literal field names and the "and" joiner used when contact queries are written as
 * text, so each string is defined once.
 */
namespace TorveDor.Account.Repositories
{
    /// <summary>
    /// Field names and query words of the contact queries.
    /// </summary>
    public static class Constants
    {
        public const string And = "and";
        public const string Type = "Type";
        public const string MainContact = "MainContact";
        public const string FieldActive = "Active";

        public static class Contacts
        {
            /// <summary>
            /// The nested names keep the ID casing of the contact fields, e.g. ContactID, which
            /// differs from the app model's Id.
            /// </summary>
            public const string ContactId = "ContactID";
            public const string FullName = "FullName";
            public const string AccountId = "AccountID";
            public const string AccountName = "AccountName";
            public const string AccountManagerId = "AccountManagerID";
            public const string JobDescription = "JobDescription";
            public const string PersonId = "PersonID";
            /// <summary>
            /// Holds the same value as the outer MainContact constant.
            /// </summary>
            public const string MainContact = "MainContact";
            public const string MainSocialLink = "MainSocialLink";
            public const string MainSocialType = "MainSocialType";
            public const string EnableMainSocial = "EnableMainSocial";
            public const string OpportunityId = "OpportunityID";
        }
    }
}
