/*
 * Stores the user's chosen opportunity sorting option in ISettings as an integer under one fixed
 * key, and casts it back to SortingOption on read.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;

namespace TorveDor.Opportunity.DataSources
{
    public class OportunitySettingsDataSource : IOpportunitySettingsDataSource
    {
        /// <summary>
        /// Renaming this key would leave values already saved under it unread.
        /// </summary>
        const string OpportunitiesSortingOptionName = "OpportuntiesSortingOptionName";

        private readonly ISettings _provider;

        public OportunitySettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }

        public SortingOption OpportunitiesSortingOption
        {
            get => (SortingOption)_provider.GetIntValue(OpportunitiesSortingOptionName);
            set => _provider.SetIntValue(OpportunitiesSortingOptionName, (int)value);
        }
    }
}
