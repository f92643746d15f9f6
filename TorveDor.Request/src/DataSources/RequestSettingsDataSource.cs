/*
 * Stores the request module's user preferences in an ISettings provider, one key per preference.
 * Enum preferences are saved as their int value and cast back on read. Filter settings are saved
 * as whole objects, and notifications as an inverted flag. Each getter reads the provider on every
 * access, so nothing is cached here.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using TorveDor.Request.Helpers;
using TorveDor.Request.ViewModels;
using Telerik.XamarinForms.Input;

namespace TorveDor.Request.DataSources
{
    public class RequestSettingsDataSource : IRequestSettingsDataSource
    {
        private readonly ISettings _provider;

        /// <summary>
        /// Names the stored 'disabled' flag; RequestNotificationsEnabled inverts it in both
        /// directions.
        /// </summary>
        const string RequestNotificationsDisabledKeyName = "RequestNotificationsDisabled";
        const string RequestListInvolvementSettingName = "RequestListInvolvementPreferenceSetting";
        const string RequestListSortingPreferenceSettingName = "RequestListSortingPreferenceSetting";
        const string RequestListFilterPreferenceSettingName = "RequestListFilterPreferenceSetting";
        const string WorkflowListFilterPreferenceSettingName = "WorkflowListFilterPreferenceSetting";
        const string CalendarViewModeSettingName = "CalendarViewModeSetting";
        const string InboxListItemViewModeSettingName = "InboxListItemViewModeSetting";
        const string AccountRequestListItemViewModeSettingName = "AccountRequestListItemViewModeSetting";

        /// <summary>
        /// The provider is kept as given, and every property forwards straight to it.
        /// </summary>
        public RequestSettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }

        public bool RequestNotificationsEnabled
        {
            get
            {
                // Negates the stored flag, so whatever the provider returns for an unset key is
                // inverted here too.
                return !_provider.GetBoolValue(RequestNotificationsDisabledKeyName);
            }
            set
            {
                // Setting RequestNotificationsEnabled = false stores true under the disabled key,
                // and setting it to true stores false.
                _provider.SetBoolValue(RequestNotificationsDisabledKeyName, !value);
            }
        }

        public Involvement RequestListInvolvement
        {
            get
            {
                // The stored int is cast to Involvement with no range check, so an unknown number
                // becomes an undefined enum value.
                return (Involvement)_provider.GetIntValue(RequestListInvolvementSettingName);
            }
            set
            {
                _provider.SetIntValue(RequestListInvolvementSettingName, (int)value);
            }
        }

        public SortingOption RequestListSortingOption
        {
            get
            {
                // Unlike the view modes, the sorting, involvement and notification reads pass no
                // default and leave the fallback to the provider.
                return (SortingOption)_provider.GetIntValue(RequestListSortingPreferenceSettingName);
            }
            set
            {
                _provider.SetIntValue(RequestListSortingPreferenceSettingName, (int)value);
            }
        }

        /// <summary>
        /// Reads and writes the same key as RequestListSortingOption, so setting either one changes
        /// both.
        /// </summary>
        public SortingOption ActivityListSortingOption
        {
            get
            {
                return (SortingOption)_provider.GetIntValue(RequestListSortingPreferenceSettingName);
            }
            set
            {
                _provider.SetIntValue(RequestListSortingPreferenceSettingName, (int)value);
            }
        }

        public FilterSettings WorkflowListFilters
        {
            get
            {
                // Each list saves its filters under its own key, so workflow and request filters
                // stay separate.
                return _provider.GetObject<FilterSettings>(WorkflowListFilterPreferenceSettingName);
            }
            set
            {
                _provider.SetObject(WorkflowListFilterPreferenceSettingName, value);
            }
        }

        public FilterSettings RequestListFilters
        {
            get
            {
                return _provider.GetObject<FilterSettings>(RequestListFilterPreferenceSettingName);
            }
            set
            {
                _provider.SetObject(RequestListFilterPreferenceSettingName, value);
            }
        }

        public CalendarViewMode CalendarViewMode
        {
            get
            {
                // Passes MultiDay as the provider's default; the inbox and account request view
                // modes pass List in the same way.
                return (CalendarViewMode)_provider.GetIntValue(CalendarViewModeSettingName, (int)CalendarViewMode.MultiDay);
            }
            set
            {
                _provider.SetIntValue(CalendarViewModeSettingName, (int)value);
            }
        }

        public InboxViewMode InboxViewMode
        {
            get
            {
                return (InboxViewMode)_provider.GetIntValue(InboxListItemViewModeSettingName, (int)InboxViewMode.List);
            }
            set
            {
                _provider.SetIntValue(InboxListItemViewModeSettingName, (int)value);
            }
        }

        public RequestViewMode AccountRequestViewMode
        {
            get
            {
                return (RequestViewMode)_provider.GetIntValue(AccountRequestListItemViewModeSettingName, (int)RequestViewMode.List);
            }
            set
            {
                _provider.SetIntValue(AccountRequestListItemViewModeSettingName, (int)value);
            }
        }
    }
}
