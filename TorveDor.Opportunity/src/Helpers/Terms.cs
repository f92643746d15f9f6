/*
 * Returns a new, empty term dictionary on every call, so callers can change it freely.
 */
using System.Collections.Generic;

using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;

namespace TorveDor.Opportunity.Helpers
{
    public static class Terms
    {
        public static Dictionary<string, string> GetOpportunityTerms()
        {
            return new Dictionary<string, string>();
        }
    }
}
