/*
 * Extends BrowserResultData with a ProjectNumber that only this assembly can set.
 */
using CyveTix.App.DataModels;

namespace TorveDor.Request.DataModels
{
    public class RequestBrowserResultData : BrowserResultData
    {
        public object ProjectNumber { get; internal set; }
    }
}
