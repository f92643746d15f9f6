using System;
using Android.Webkit;
using TorveDor.Report.Helpers;

namespace TorveDor.Report.Droid.Helpers
{
    /// <summary>
    /// Report pages are shown in the Android web view, whose cookies live in its CookieManager.
    /// </summary>
    public class AndroidReportsHelper : IReportsHelper
    {
        /// <summary>
        /// Expires every cookie the web view would send to the URI, so the report page starts a new
        /// session.
        /// </summary>
        public void RemoveCookiesForURI(Uri uri)
        {
            var cookieManager = CookieManager.Instance;
            string url = uri.ToString();
            string cookies = cookieManager.GetCookie(url);
            if (string.IsNullOrEmpty(cookies))
            {
                return;
            }

            foreach (string cookie in cookies.Split(';'))
            {
                string name = cookie.Split('=')[0].Trim();
                cookieManager.SetCookie(url, name + "=; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
            }

            cookieManager.Flush();
        }
    }
}
