/*
 * Persists the chosen opportunity sorting as an integer in an ISettings store, casting to and from
 * SortingOption on each access.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;

namespace ObvoDex.DataSources
{
    public class CRMSettingsDataSource : ICRMSettingsDataSource
    {
        private readonly ISettings _provider;

        /// <summary>
        /// The value is stored under this exact text, so altering the string reads a different
        /// entry.
        /// </summary>
        private const string OpportunitiesSortingOptionName = "OpportuntiesSortingOptionName";

        public CRMSettingsDataSource(ISettings provider)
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
