/*
 * Stores and reads the account list filter preference through the injected settings provider, as a
 * FilterSettings object under one fixed key.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.DataSources.Interfaces;

namespace TorveDor.Account.DataSources
{
    public class AccountSettingsDataSource : IAccountSettingsDataSource
    {
        private readonly ISettings _provider;
        private const string AccountListFilterPreferenceSettingName = "AccountListFilterPreferenceSetting";

        public AccountSettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }

        public FilterSettings AccountListFilterOption
        {
            // Each read goes to the provider again; nothing is cached here.
            get => _provider.GetObject<FilterSettings>(AccountListFilterPreferenceSettingName);
            set => _provider.SetObject(AccountListFilterPreferenceSettingName, value);
        }
    }
}
