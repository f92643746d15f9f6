using System.Collections.Generic;

namespace TorveDor.Account.Helpers
{
    /// <summary>
    /// Translation keys with their English fallback text for the account screens.
    /// </summary>
    public static class Terms
    {
        /// <summary>
        /// Returns a new dictionary on every call, so callers may change it freely.
        /// </summary>
        public static Dictionary<string, string> GetAccountTerms()
        {
            return new Dictionary<string, string>
            {
                { "3426", "Financial" },
                { "6436", "Marketing" },
                { "228", "Remarks" },
                { "13808", "Free fields" },
                { "8887", "Other" },
            };
        }
    }
}
