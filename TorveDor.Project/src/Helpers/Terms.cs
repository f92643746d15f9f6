/*
 * Builds a map from translation keys to their English texts for project screens; each call returns
 * a new dictionary, so a caller may change it without affecting others.
 */
using System.Collections.Generic;

namespace TorveDor.Project.Helpers
{
    public static class Terms
    {
        public static Dictionary<string, string> GetProjectTerms()
        {
            return new Dictionary<string, string>
            {
                { "34066", "Child projects" },
                { "18902", "Fixed price" },
                { "22171", "Time & material" },
                { "6992", "Internal" },
                { "22069", "Production" },
                { "356", "Training" },
                { "8671", "Projects" },
                { "192", "Proposed" },
                { "2690", "Project Number" },
            };
        }
    }
}
