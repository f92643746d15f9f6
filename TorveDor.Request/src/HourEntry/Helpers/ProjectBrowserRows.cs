using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CyveTix.App.Models;

namespace TorveDor.Request.HourEntry.Helpers
{
    /// <summary>
    /// The other columns of a browser row, as the request browser read them: a project row tells
    /// the project's account and whether the project plans its hours per deliverable and WBS
    /// line.
    /// </summary>
    public static class ProjectBrowserRows
    {
        private static readonly ConditionalWeakTable<BrowserRow, Dictionary<string, string>> Columns = new ConditionalWeakTable<BrowserRow, Dictionary<string, string>>();

        public static void SetColumns(BrowserRow row, Dictionary<string, string> columns)
        {
            Columns.AddOrUpdate(row, columns);
        }

        public static string AccountName(BrowserRow row)
        {
            return Column(row, "AccountName");
        }

        public static bool UseDeliverableWBS(BrowserRow row)
        {
            var value = Column(row, "UseDeliverableWBS");
            return "1".Equals(value) || "true".Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        private static string Column(BrowserRow row, string name)
        {
            return row != null && Columns.TryGetValue(row, out var columns) && columns.TryGetValue(name, out var value) ? value : null;
        }
    }
}
