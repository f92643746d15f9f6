using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.DataModels.SystemInfo;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Repositories.Interfaces;
using Newtonsoft.Json;

#pragma warning disable CS0618 // the social identity is read through the plain-JSON routes
namespace CyveTix.Repositories
{
    /// <summary>
    /// What the server tells about itself, the user and the company's settings, and the texts of
    /// the user's language. Translations are kept in the local database for a day, and used from
    /// there when the server can't be reached.
    /// </summary>
    public class SystemInfoRepository : BaseRepository, ISystemInfoRepository
    {
        private const string EntityService = "/services/calvetro.entity.rest.svc/";
        private const string ActionService = "/services/calvetro.action.rest.svc/";
        /// <summary>
        /// Social identities exist from this server version on.
        /// </summary>
        private const double SocialVersion = 259;

        private readonly ISynergyDataSource _dataSource;
        private readonly IExternalDataSource _externalDataSource;
        private readonly ISqlDataSource _sqlDataSource;
        private readonly ITranslationEngine _translationEngine;

        public SystemInfoRepository(ISynergyDataSource dataSource, IExternalDataSource externalDataSource, ISqlDataSource sqlDataSource, ITranslationEngine translationEngine)
        {
            _dataSource = dataSource;
            _externalDataSource = externalDataSource;
            _sqlDataSource = sqlDataSource;
            _translationEngine = translationEngine;
        }

        /// <summary>
        /// Null when the server has no details for the user. The version is the major and minor
        /// number as one value: 503 and 2 give 503.2.
        /// </summary>
        public async Task<ServerInfo> GetServerInfo()
        {
            var data = await _dataSource.GetEntityAsync<ServerInfoData>(EntityService + "ServerInfo", CancellationTokenSource.Token);
            if (data == null)
                return null;

            int.TryParse(data.ServerVersion, NumberStyles.Integer, CultureInfo.InvariantCulture, out var major);
            int.TryParse(data.ServerVersionMinor, NumberStyles.Integer, CultureInfo.InvariantCulture, out var minor);
            return new ServerInfo
            {
                CompanyGuid = data.CompanyGuid,
                DivisionGuid = data.DivisionGuid,
                ServerVersionMajor = major,
                ServerVersionMinor = minor,
                ServerVersion = double.Parse(major + "." + minor, CultureInfo.InvariantCulture),
                IsServiceEngineer = data.IsServiceEngineer,
                PushEnabled = data.PushEnabled,
                PinEnforced = data.PINEnforced,
                SocialPushEnabled = data.SocialPushEnabled,
                ChatPushEnabled = data.ChatPushEnabled,
                CSModules = SplitList(data.CSModules),
                EnableFieldServiceOffline = data.EnableFieldServiceOffline,
                PSAShowAllMandatoryFields = data.PSAShowAllMandatoryFields,
                MobileMenuItems = SplitList(data.MobileMenuItems)
                    .Select(item => Enum.TryParse(item, true, out MenuItemIdentifier identifier) ? identifier : (MenuItemIdentifier?)null)
                    .Where(identifier => identifier.HasValue).Select(identifier => identifier.Value).ToList(),
                ForceMenu = data.ForceMenu,
                LockMenu = data.LockMenu,
                SMSEvaluationScore = data.SMSEvaluationScore,
                PSANumberOfDays = data.PSANumberOfDays
            };
        }

        /// <summary>
        /// Null when the server has no details for the user. A blank language is English. From the
        /// version that has social identities on, the user's identity is looked up as well; a user
        /// without one keeps none.
        /// </summary>
        public async Task<UserInfo> GetUserInfo(double serverVersion)
        {
            var data = await _dataSource.GetEntityAsync<UserInfoData>("UserInfo", CancellationTokenSource.Token);
            if (data == null)
                return null;

            var user = new UserInfo
            {
                UserName = data.UserName,
                FullName = data.FullName,
                JobDescription = data.JobDescription,
                Language = string.IsNullOrWhiteSpace(data.Language) ? "EN" : data.Language,
                ResourceId = data.ResID,
                Timezone = data.Timezone
            };

            if (serverVersion >= SocialVersion)
            {
                try
                {
                    var identity = await _externalDataSource.GetEntityAsync<SocialIdentityData>($"api/exs/identity/get/{data.ResID}/1", CancellationTokenSource.Token);
                    if (identity != null && identity.Id != Guid.Empty)
                        user.SocialIdentity = identity.Id;
                }
                catch (CalvetroConnectionException)
                {
                    // No identity: the social parts stay hidden.
                }
                catch (EntityNotFoundException)
                {
                }
                user.HasTriedRetrievingSocialId = true;
            }

            return user;
        }

        /// <summary>
        /// Applies the language's texts to the translation engine: the stored ones when they are
        /// less than a day old, else freshly downloaded and stored, or the stored ones when the
        /// device is offline.
        /// </summary>
        public async Task InitialiseTranslations(string language)
        {
            var connection = _sqlDataSource.Connection;
            var stored = await connection.FindAsync<DbTranslation>(language);
            List<TranslationItem> translations = null;

            if (stored == null || DateTime.Now.CompareTo(stored.DownloadedDate.AddDays(1)) > 0)
            {
                try
                {
                    translations = await DownloadTranslations(language);
                }
                catch (CalvetroOfflineException)
                {
                }

                if (translations != null)
                {
                    await connection.RunInTransactionAsync(db =>
                    {
                        db.Execute("DELETE FROM DbTerm WHERE TranslationLanguage = ?", language);
                        db.InsertAll(translations.Select(t => new DbTerm { TermId = t.Id, Description = t.Description, TranslationLanguage = language }), false);
                        db.InsertOrReplace(new DbTranslation { Language = language, DownloadedDate = DateTime.Now });
                    });
                }
            }

            if (translations == null)
            {
                var terms = await connection.Table<DbTerm>().Where(t => t.TranslationLanguage == language).ToListAsync();
                translations = terms.Select(t => new TranslationItem { Id = t.TermId, Description = t.Description }).ToList();
            }

            _translationEngine.ApplyTranslations(translations);
        }

        public Task<PingResult> PingAsync(string url, UserAgentBuilder userAgentBuilder)
        {
            return _dataSource.PingAsync(url, userAgentBuilder);
        }

        public Task<bool> CheckSvcHandler()
        {
            return _dataSource.CheckSvcHandler();
        }

        public Task ResetDatabase()
        {
            return _sqlDataSource.ResetDatabase();
        }

        /// <summary>
        /// Every requested name is in the result, its first value read as the given type: null when
        /// the server has none or it doesn't read as that type. A flag reads "1" and "true" as true.
        /// </summary>
        public async Task<SynergySettingsCollection> GetSynergySettings(string module, Dictionary<string, Type> settings)
        {
            var postData = JsonConvert.SerializeObject(new
            {
                InputMessage = new { Module = module, Settings = string.Join(",", settings.Keys) }
            });
            var data = await _dataSource.ActionPostListAsync<SettingData>(ActionService + "GetSettings_Process", postData, CancellationTokenSource.Token)
                       ?? new List<SettingData>();

            var result = new SynergySettingsCollection();
            foreach (var setting in settings)
            {
                var value = data.FirstOrDefault(d => string.Equals(d.SettingName, setting.Key, StringComparison.OrdinalIgnoreCase))
                    ?.SettingValue1?.results?.FirstOrDefault();
                result.Add(new SynergySetting { Name = setting.Key, Value = ReadSetting(value, setting.Value) });
            }

            return result;
        }

        private async Task<List<TranslationItem>> DownloadTranslations(string language)
        {
            var endpoint = new EndpointBuilder(EntityService + "Translation")
            {
                Filters = new List<IFilter> { new StringFilter("Language", language) }
            };

            var translations = new List<TranslationItem>();
            do
            {
                var page = await _dataSource.GetListAsync<TermData>(endpoint.Build(), CancellationTokenSource.Token);
                if (page != null)
                    translations.AddRange(page.Select(t => new TranslationItem { Id = t.Id, Description = t.Description }));
                endpoint.SkipToken = _dataSource.SkipToken;
            }
            while (!string.IsNullOrEmpty(endpoint.SkipToken));

            return translations;
        }

        private static object ReadSetting(string value, Type type)
        {
            if (value == null)
                return null;
            if (type == typeof(bool))
                return value == "1" || (bool.TryParse(value, out var flag) && flag);
            try
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static List<string> SplitList(string value)
        {
            return (value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Trim()).Where(item => item.Length > 0).ToList();
        }
    }
}
