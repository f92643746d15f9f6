/*
 * Builds a new dictionary on each call that maps numeric term keys to English fallback texts for
 * the document module, for example "213" to "Subject". Callers get their own copy and may change
 * it freely.
 */
using System.Collections.Generic;

namespace TorveDor.Document.Helpers
{
    public static class Terms
    {
        public static Dictionary<string, string> GetDocumentTerms()
        {
            // Collection initializers call Add, so a repeated key here would throw
            // ArgumentException on every call; each key is currently distinct.
            return new Dictionary<string, string>()
            {
                {"213","Subject" },
                {"39284","Body"},
                {"15830","Document Types" },
                {"19582","Notes" },
                {"43710","New note" },
                {"43711","Search notes" },
                {"39573","New document" },
                {"8494","Cost Center" },
                {"32869","Cost center group" },
                {"6057","Serial number" },
                {"315","Checked out" },
                {"3194","Rights" },
                {"35860","View rights" },
                {"33038","Role level" },
                {"35857","Reference point" },
                {"35771","Check in document?" }
            };
        }
    }
}
