/*
 * Supplies fixed English texts for hour entry screens, keyed by numeric strings.
 */
using System.Collections.Generic;

namespace TorveDor.Request.HourEntry.Helpers
{
    public class Terms
    {
        public Terms()
        {
        }
        /// <summary>
        /// Builds a new dictionary on every call, so a caller may change its copy without affecting
        /// others; a duplicate key in the initializer would throw ArgumentException at run time.
        /// Values are returned exactly as written, including the leading space in one entry.
        /// </summary>
        public static Dictionary<string, string> GetPSATerms()
        {
            return new Dictionary<string, string>()
            {
                { "38549", "Hour planning" },
                { "9625", "Hour Entry" },
                        { "27459", "Hour Entries"},
                       {"41855", "Nothing planned"},
                        { "9469", "Capacity planning" },
                        { "10813", "Completed" },
                        { "41546", "Starts" },
                        { "41547", "Ends" },
                        { "40943", "Planned hours" },
                        { "30453", "Planned capacity" },
                        { "41861", "Your hours have been submitted" },
                        { "226", "Overdue" },
                        { "43953", " Overdue hours" },
                        { "37771", "Non-project hours" },
                        { "37216", "Project hours" },
                        { "3749", "Warning" },
                        { "39899", "Add Hours" },
                        { "42497", "The options to show project hours or non-project hours are disabled." }
            };
        }
    }
}
