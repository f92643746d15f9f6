using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Repositories;
using CyveTix.Repositories.Interfaces;
using CyveTix.Synergy.DataModels;
using Newtonsoft.Json;

namespace CyveTix.Synergy.Repositories
{
    /// <summary>
    /// Server, user, translation and settings lookups that the login and startup screens make
    /// against the Synergy server, through the entity and action services.
    /// </summary>
    public class SystemInfoRepository : BaseRepository, ISystemInfoRepository
    {
        private const string EntityService = "/services/calvetro.entity.rest.svc/";
        private const string ActionService = "/services/calvetro.action.rest.svc/";

        private readonly ISynergyDataSource _dataSource;
        private readonly ISqlDataSource _sqlDataSource;
        private readonly ITranslationEngine _translationEngine;

        public SystemInfoRepository(ISynergyDataSource dataSource, ISqlDataSource sqlDataSource, ITranslationEngine translationEngine)
        {
            _dataSource = dataSource;
            _sqlDataSource = sqlDataSource;
            _translationEngine = translationEngine;
        }

        public Task<PingResult> PingAsync(string url, UserAgentBuilder userAgentBuilder) => _dataSource.PingAsync(url, userAgentBuilder);

        public Task<bool> CheckSvcHandler() => _dataSource.CheckSvcHandler();

        public Task ResetDatabase() => _sqlDataSource.ResetDatabase();

        public async Task<ServerInfo> GetServerInfo()
        {
            var data = await _dataSource.GetEntityAsync<ServerInfoData>(EntityService + "ServerInfo", CancellationTokenSource.Token);
            return data == null ? null : ToServerInfo(data);
        }

        /// <summary>
        /// The server sends its version as major ("262") and minor ("1") text; the app compares
        /// them as one number, 262.1. A version that already holds a point is taken as it is.
        /// </summary>
        public static ServerInfo ToServerInfo(ServerInfoData data)
        {
            var versionText = data.ServerVersion ?? "0";
            if (!versionText.Contains(".") && !string.IsNullOrWhiteSpace(data.ServerVersionMinor))
            {
                versionText += "." + data.ServerVersionMinor.Trim();
            }

            var version = double.Parse(versionText, CultureInfo.InvariantCulture);
            return new ServerInfo
            {
                CompanyGuid = data.CompanyGuid,
                DivisionGuid = data.DivisionGuid,
                ServerVersion = version,
                ServerVersionMajor = (int)version,
                ServerVersionMinor = int.TryParse(data.ServerVersionMinor, out var minor) ? minor : 0,
                IsServiceEngineer = data.IsServiceEngineer,
                PushEnabled = data.PushEnabled,
                PinEnforced = data.PINEnforced,
                SocialPushEnabled = data.SocialPushEnabled,
                ChatPushEnabled = data.ChatPushEnabled,
                CSModules = SplitList(data.CSModules).ToList(),
                EnableFieldServiceOffline = data.EnableFieldServiceOffline,
                PSAShowAllMandatoryFields = data.PSAShowAllMandatoryFields,
                MobileMenuItems = SplitList(data.MobileMenuItems).Select(item => (MenuItemIdentifier)int.Parse(item, CultureInfo.InvariantCulture)).ToList(),
                ForceMenu = data.ForceMenu,
                LockMenu = data.LockMenu,
                SMSEvaluationScore = data.SMSEvaluationScore,
                PSANumberOfDays = data.PSANumberOfDays
            };
        }

        private static IEnumerable<string> SplitList(string value)
        {
            return (value ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(item => item.Trim());
        }

        public async Task<UserInfo> GetUserInfo(double serverVersion)
        {
            var data = await _dataSource.GetEntityAsync<UserInfoData>(EntityService + "UserInfo", CancellationTokenSource.Token);
            if (data == null)
            {
                return null;
            }

            return new UserInfo
            {
                ResourceId = data.ResID,
                FullName = data.FullName,
                UserName = data.UserName,
                Language = string.IsNullOrWhiteSpace(data.Language) ? "EN" : data.Language,
                Timezone = data.Timezone,
                JobDescription = data.JobDescription
            };
        }

        public async Task InitialiseTranslations(string language)
        {
            var terms = await _dataSource.GetListAsync<TermData>(EntityService + "Translation?$filter=Language eq '" + language?.Replace("'", "''") + "'", CancellationTokenSource.Token);
            if (terms != null)
            {
                _translationEngine.ApplyTranslations(terms.Select(term => new TranslationItem { Id = term.Id, Description = term.Description }).ToList());
            }
        }

        /// <summary>
        /// Asks the server for the named settings of one module. Each value is the setting's first
        /// value, converted to the type the caller asked for; a setting without a value, or one the server
        /// does not know, is null.
        /// </summary>
        public async Task<SynergySettingsCollection> GetSynergySettings(string module, Dictionary<string, Type> settings)
        {
            var postData = JsonConvert.SerializeObject(new { InputMessage = new { Module = module, Settings = string.Join(",", settings.Keys) } });
            var data = await _dataSource.ActionPostListAsync<SettingData>(ActionService + "GetSettings_Process", postData, CancellationTokenSource.Token);

            var collection = new SynergySettingsCollection();
            foreach (var setting in data ?? new List<SettingData>())
            {
                if (setting.SettingName == null || collection.Contains(setting.SettingName))
                {
                    continue;
                }

                var value = setting.SettingValue1?.results?.FirstOrDefault();
                settings.TryGetValue(setting.SettingName, out var type);
                collection.Add(new SynergySetting
                {
                    Name = setting.SettingName,
                    Value = value == null || type == null || type == typeof(string) ? value : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture)
                });
            }

            // Every setting asked for is in the collection, so callers may read its Value.
            foreach (var name in settings.Keys.Where(name => !collection.Contains(name)))
            {
                collection.Add(new SynergySetting { Name = name });
            }

            return collection;
        }
    }
}
