using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;

namespace ObvoDex.DataSources
{
    public class CRMSettingsDataSource : ICRMSettingsDataSource
    {
        private readonly ISettings _provider;

        /// <summary>
        /// This string is the persisted settings key; renaming it loses the user's saved sorting.
        /// </summary>
        private const string OpportuntiesSortingOptionName = "OpportuntiesSortingOptionName";

        public CRMSettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }

        public SortingOption OpportuntiesSortingOption
        {
            // The stored int is cast straight to SortingOption with no range check, so a value
            // outside the enum passes through as is.
            get => (SortingOption)_provider.GetIntValue(OpportuntiesSortingOptionName);
            set => _provider.SetIntValue(OpportuntiesSortingOptionName, (int)value);
        }
    }
}
