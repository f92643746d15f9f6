/*
 * Supplies the employee module's text entries, keyed by numeric string; each call builds a new
 * dictionary, so a caller may change its copy without affecting later calls.
 */
using System.Collections.Generic;
using CyveTix.App.Helpers;

namespace TorveDor.Employee.Helpers
{
    public static class Terms
    {
        public static Dictionary<string, string> GetEmployeeTerms()
        {
            return new Dictionary<string, string>()
            {
                { "43930", "You can start or resume a chat with your colleague via the chat button!"}
            };
        }
    }
}
