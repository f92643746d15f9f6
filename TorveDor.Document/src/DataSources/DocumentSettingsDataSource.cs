/*
 * Persists the user's document list preferences through an injected ISettings provider. It stores
 * a sort option, a filter object, and one view mode each for accounts, contacts, projects, items,
 * employees and opportunities. Enums are saved as their integer values and cast back on read,
 * while the filter goes through the provider's object storage. Every property reads or writes the
 * provider on each access, so nothing is cached here and a set is visible to the next get at once.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.DataSources.Interfaces;
using TorveDor.Document.ViewModels;

namespace TorveDor.Document.DataSources
{
    public class DocumentSettingsDataSource : IDocumentSettingsDataSource
    {
        /// <summary>
        /// All reads and writes go straight to this provider; the class keeps no values of its own.
        /// </summary>
        private readonly ISettings _provider;
        /// <summary>
        /// Each constant is the storage key for one preference. Renaming a key leaves any value
        /// saved under the old name unread.
        /// </summary>
        private const string DocumentListSortingPreferenceSettingName = "DocumentListSortingPreferenceSetting";
        private const string DocumentListFilterPreferenceSettingName = "DocumentListFilterPreferenceSetting";
        private const string DocumentListAccountViewModeSettingName = "DocumentListAccountViewModeSetting";
        private const string DocumentListContactViewModeSettingName = "DocumentListContactViewModeSetting";
        private const string DocumentListProjectViewModeSettingName = "DocumentListProjectViewModeSetting";
        private const string DocumentListItemViewModeSettingName = "DocumentListItemViewModeSetting";
        private const string DocumentListEmployeeViewModeSettingName = "DocumentListEmployeeViewModeSetting";
        private const string DocumentListOpportunityViewModeSettingName = "DocumentListOpportunityViewModeSetting";

        public DocumentSettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }

        public DocumentListFilter DocumentListSortingOption
        {
            get
            {
                // Unlike the view modes, no default is passed here, so what an unset key returns
                // depends on the provider's single-argument GetIntValue.
                return (DocumentListFilter)_provider.GetIntValue(DocumentListSortingPreferenceSettingName);
            }
            set
            {
                // The enum is stored as its integer, so renumbering DocumentListFilter would
                // change what saved values read back as.
                _provider.SetIntValue(DocumentListSortingPreferenceSettingName, (int)value);
            }
        }
        public FilterSettings DocumentListFilters
        {
            get
            {
                // What comes back for a key that was never set depends on the provider's
                // GetObject.
                return _provider.GetObject<FilterSettings>(DocumentListFilterPreferenceSettingName);
            }
            set
            {
                _provider.SetObject(DocumentListFilterPreferenceSettingName, value);
            }
        }
        public DocumentsViewMode AccountDocumentsViewMode
        {
            get
            {
                // The default of 0 means an unset account view mode reads as the DocumentsViewMode
                // whose value is 0.
                return (DocumentsViewMode)_provider.GetIntValue(DocumentListAccountViewModeSettingName, 0);
            }
            set
            {
                _provider.SetIntValue(DocumentListAccountViewModeSettingName, (int)value);
            }
        }
        public DocumentsViewMode ProjectDocumentsViewMode
        {
            get
            {
                // The cast does not check the range, so a stored integer outside the enum yields
                // an undefined DocumentsViewMode value rather than an error.
                return (DocumentsViewMode)_provider.GetIntValue(DocumentListProjectViewModeSettingName, 0);
            }
            set
            {
                // Each context writes under its own key, so changing the project view mode leaves
                // the other contexts' modes untouched.
                _provider.SetIntValue(DocumentListProjectViewModeSettingName, (int)value);
            }
        }
        public DocumentsViewMode ContactDocumentsViewMode
        {
            get
            {
                // Same read pattern as the account mode: a missing contact key falls back to 0.
                return (DocumentsViewMode)_provider.GetIntValue(DocumentListContactViewModeSettingName, 0);
            }
            set
            {
                _provider.SetIntValue(DocumentListContactViewModeSettingName, (int)value);
            }
        }
        public DocumentsViewMode ItemDocumentsViewMode
        {
            get
            {
                // The item view mode is read with the same default of 0 and the same unchecked
                // cast.
                return (DocumentsViewMode)_provider.GetIntValue(DocumentListItemViewModeSettingName, 0);
            }
            set
            {
                _provider.SetIntValue(DocumentListItemViewModeSettingName, (int)value);
            }
        }
        public DocumentsViewMode EmployeeDocumentsViewMode
        {
            get
            {
                // Employee view mode follows the same integer key, default and cast as the other
                // contexts.
                return (DocumentsViewMode)_provider.GetIntValue(DocumentListEmployeeViewModeSettingName, 0);
            }
            set
            {
                _provider.SetIntValue(DocumentListEmployeeViewModeSettingName, (int)value);
            }
        }
        public DocumentsViewMode OpportunityDocumentsViewMode
        {
            get
            {
                // Opportunity view mode uses its own key with the shared default of 0, like the
                // other five contexts.
                return (DocumentsViewMode)_provider.GetIntValue(DocumentListOpportunityViewModeSettingName, 0);
            }
            set
            {
                _provider.SetIntValue(DocumentListOpportunityViewModeSettingName, (int)value);
            }
        }
    }
}
