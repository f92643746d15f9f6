/*
 * Maps numeric text keys to English strings for the request module. Each call returns a new
 * dictionary, so a caller may change it freely. A key written twice in the initializer would throw
 * ArgumentException when the method runs.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorveDor.Request.Helpers
{
    public static class Terms
    {
        /// <summary>
        /// Keys are numeric strings, not ints, so lookups must use the same string form; for
        /// example "233" gives "Realize".
        /// </summary>
        public static Dictionary<string, string> GetRequestTerms()
        {
            return new Dictionary<string, string>
            {
                {"34837", "Are you sure that you want to remove this request from your workflow?"},
                {"43802", "Create a request"},
                {"43845", "Notification types"}, 
                {"43844", "You receive notifications for all kind of posts in the timeline."+
                        "You can disable specific notifications at any time."},
                {"43898", "Enable workflow notifications"},
                {"43899", "You receive notifications for all kind of requests in your workflow. You can disable specific notifications at any time."},
                {"43932", "You can switch the view mode of your calendar here."},
                {"23939", "Approve"},
                {"233", "Realize"},
                {"234", "Process"},
                {"17689", "Approved" },
                { "6337", "Check" },

                // Request searchfilter
                { "9675", "max." },
                { "1554", "Unread" },
                { "236", "Request Types" },
            };
        }
    }
}
