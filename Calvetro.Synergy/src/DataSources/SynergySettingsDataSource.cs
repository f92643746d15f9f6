/*
 * Persists the opportunities sorting preference through an injected settings store, saving the
 * enum as an integer under one fixed key.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;

namespace Calvetro.Synergy.DataSources
{
    public class SynergySettingsDataSource : ISynergySettingsDataSource
    {
        private readonly ISettings _provider;
        /// <summary>
        /// Saved values are found by this exact text, so changing it would leave earlier
        /// preferences unread.
        /// </summary>
        private const string _opportunitiesSortingOptionName = "OpportuntiesSortingOptionName";
        public SynergySettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }

        #region Preferences

        public SortingOption OpportunitiesSortingOption
        {
            // The cast does no range check, so an unknown stored integer becomes an undefined
            // SortingOption value.
            get { return (SortingOption)_provider.GetIntValue(_opportunitiesSortingOptionName); }
            set { _provider.SetIntValue(_opportunitiesSortingOptionName, (int)value); }
        }

        #endregion
    }
}
