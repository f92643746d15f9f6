/*
 * Exposes the WentLocalBefore flag as a property that reads and writes straight through to the
 * injected settings store under a fixed key, so each get and set goes to the store without
 * caching.
 */
using CyveTix.DataSources.Interfaces;

namespace Calvetro.FieldService.DataSources
{
    public class FieldServiceSettingsDataSource : IFieldServiceSettingsDataSource
    {
        private readonly ISettings _provider;

        private const string WentLocalBeforeSettingName = "WentLocalBefore";

        public FieldServiceSettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }

        public bool WentLocalBefore
        {
            get => _provider.GetBoolValue(WentLocalBeforeSettingName);
            set => _provider.SetBoolValue(WentLocalBeforeSettingName, value);
        }
    }
}
