/*
 * Supplies the module's terms; GetSynergyTerms returns a new, empty dictionary on every call.
 */
using System.Collections.Generic;

// ReSharper disable InconsistentNaming
namespace Calvetro.Expenses.Helpers
{
    public class Terms
    {
        public static Dictionary<string, string> GetSynergyTerms()
        {
            return new Dictionary<string, string>();
        }
    }
}
