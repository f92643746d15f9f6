/*
 * Wraps a list of browser rows; the constructor starts Records as an empty list, so a new result
 * never holds null.
 */
using System.Collections.Generic;
using CyveTix.App.Models;

namespace TorveDor.Request.Models
{
    public class BrowserResult
    {
        public BrowserResult()
        {
            Records = new List<BrowserRow>();
        }
        public List<BrowserRow> Records { get; set; }
    }
}
