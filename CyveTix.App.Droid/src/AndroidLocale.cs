/*
 * Picks the app's culture: the current culture, or en-US when the current culture's name contains
 * "th" or "ar".
 */
using CyveTix.App.Interfaces;
using System;
using System.Globalization;
using System.Linq;
using Android.Content.Res;
using CyveTix.App.Droid;
using Java.Util;

namespace CyveTix.App.Droid;

public class AndroidLocale : ILocale
{
    #region ILocale implementation
    public CultureInfo GetLocale()
    {
        // The test below lowercases the whole culture name and looks for a substring, so those
        // letters anywhere in the name, region part included, switch the result to en-US.
        var ci = CultureInfo.CurrentCulture;

        // http://stackoverflow.com/questions/3191664/list-of-all-locales-and-their-short-codes
        if (ci.Name.ToLower().Contains("th"))
            ci = new System.Globalization.CultureInfo("en-US");

        #region others
        else if (ci.Name.ToLower().Contains("ar"))
            ci = new System.Globalization.CultureInfo("en-US");
        #endregion

        if (ci == null)
            ci = System.Globalization.CultureInfo.CurrentCulture;

        return ci;
    }

    #endregion
}
