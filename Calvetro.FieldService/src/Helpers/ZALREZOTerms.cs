/*
 * Adds a fixed set of English term texts, keyed by numeric string codes, to a dictionary of terms
 * that the caller passes in.
 */
using System.Collections.Generic;

namespace Calvetro.FieldService.Helpers
{
    public class ZALREZOTerms
    {
        public static void AddCSFieldServiceTerms(Dictionary<string, string> terms)
        {
            var csTerms = new Dictionary<string, string>()
            {
                { "219704", "Hour overview" },
                { "219747", "Break hours" },
                { "219705", "Entered hours" },
                { "219706", "Hours to be entered" },
                { "210007", "Pause" },
                { "219725", "Break 1" },
                { "219726", "Break 2" },
                { "219727", "Break 3" },
                { "219951", "Navigate" },
                { "219702", "To book:" },
                { "219703", "Booked: " },
                { "219746", "Break: " }
            };

            foreach (var item in csTerms)
            {
                // Keys already present are left untouched, so texts already in the dictionary win
                // over these defaults, and a second call adds nothing.
                if (!terms.ContainsKey(item.Key))
                {
                    terms.Add(item.Key, item.Value);
                }
            }
        }
    }
}
