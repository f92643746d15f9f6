/*
 * Extends BrowserResult with a session id and column descriptions; the constructor gives both
 * ColumnInfo and Records new empty lists.
 */
using System.Collections.Generic;
using CyveTix.App.Models;

namespace TorveDor.Request.Models
{
    public class RequestBrowserResult : BrowserResult
    {
        public RequestBrowserResult()
        {
            ColumnInfo = new List<BrowserColumn>();
            Records = new List<BrowserRow>();
        }
        public int SessionId { get; set; }
        public List<BrowserColumn> ColumnInfo { get; set; }
    }
}
