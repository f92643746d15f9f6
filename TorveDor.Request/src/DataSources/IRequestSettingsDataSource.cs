/*
 * Read-write store of request screen preferences: a notification toggle, list involvement and sort
 * orders, two filter sets, and view modes for the calendar, inbox and account requests.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.Helpers;
using TorveDor.Request.Helpers;
using TorveDor.Request.ViewModels;
using Telerik.XamarinForms.Input;

namespace TorveDor.Request.DataSources
{
    public interface IRequestSettingsDataSource
    {
        bool RequestNotificationsEnabled { get; set; }
        Involvement RequestListInvolvement { get; set; }
        SortingOption RequestListSortingOption { get; set; }
        SortingOption ActivityListSortingOption { get; set; }
        FilterSettings WorkflowListFilters { get; set; }
        FilterSettings RequestListFilters { get; set; }
        CalendarViewMode CalendarViewMode { get; set; }

        /// <summary>
        /// InboxViewMode and RequestViewMode each choose between List and Summary, as their enums
        /// in ViewModels define.
        /// </summary>
        InboxViewMode InboxViewMode { get; set; }

        RequestViewMode AccountRequestViewMode { get; set; }
    }
}
