/*
 * Returns a new dictionary on each call, mapping a translation key to its expense term text.
 */
using System.Collections.Generic;

namespace TorveDor.Expense.Helpers
{
    public static class Terms
    {
        public static Dictionary<string, string> GetExpenseTerms() => new Dictionary<string, string>()
        {
            { "43801", "Create an expense claim" },
        };
    }
}
