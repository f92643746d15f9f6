/*
 * Declares a contract for removing the cookies held for a given URI.
 */
namespace TorveDor.Report.Helpers
{
    using System;

    public interface IReportsHelper
    {
        void RemoveCookiesForURI(Uri uri);
    }
}
