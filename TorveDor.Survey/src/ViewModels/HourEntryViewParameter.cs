/*
 * Plain settable data holder grouping a project number, an optional account ID and name, a request
 * number and a BaseViewModel reference.
 */
using System;
using CyveTix.App.ViewModels.BaseClasses;

namespace TorveDor.Survey.ViewModels
{
    public class HourEntryViewParameter
    {
        public string ProjectNumber { get; set; }
        public Guid? AccountID { get; set; }
        public int RequestNumber { get; set; }
        public string AccountName { get; set; }
        public BaseViewModel BackTo { get; set; }
    }
}
