using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Models;
using CyveTix.Synergy.Repositories;
using CyveTix.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyveTix.Synergy.Tests
{
    public class SystemInfoRepositoryTests
    {
        private readonly FakeRestClient _client = new FakeRestClient();
        private readonly TranslationEngine _translations = new TranslationEngine();
        private readonly SystemInfoRepository _repository;

        public SystemInfoRepositoryTests()
        {
            var dataSource = new SynergyDataSource(new FakeConnection("http://synergy.local", _client), _translations, new FakeReachability(), null);
            _repository = new SystemInfoRepository(dataSource, null, _translations);
        }

        // The login compares ServerVersion with the app's MinimumVersion (and modules with 253.1,
        // 267.1, ...), so the server's major and minor text must become one number.
        [Fact]
        public async Task ServerInfoJoinsTheVersionAndReadsTheModuleAndMenuLists()
        {
            _client.Reply = _ => "{\"d\":{\"results\":[{\"ServerVersion\":\"262\",\"ServerVersionMinor\":\"1\",\"CSModules\":\"CSSS,ZALREZO\",\"MobileMenuItems\":\"3, 9\",\"PINEnforced\":true}]}}";

            var info = await _repository.GetServerInfo();

            Assert.Equal("http://synergy.local/services/calvetro.entity.rest.svc/ServerInfo", _client.Sent[0].Uri.ToString());
            Assert.Equal(262.1, info.ServerVersion);
            Assert.True(info.ServerVersion >= 262.1 && info.ServerVersion < 263);
            Assert.Equal(262, info.ServerVersionMajor);
            Assert.Contains("ZALREZO", info.CSModules);
            Assert.Equal(new[] { MenuItemIdentifier.Chat, MenuItemIdentifier.Accounts }, info.MobileMenuItems);
            Assert.True(info.PinEnforced);
        }

        [Fact]
        public async Task SettingsArriveAsTheAskedTypesAndUnknownOnesAreEmpty()
        {
            _client.Reply = _ => "{\"d\":{\"results\":["
                                 + "{\"SettingName\":\"VacationRequestType\",\"SettingValue1\":{\"results\":[\"5\"]}},"
                                 + "{\"SettingName\":\"ShowWeekends\",\"SettingValue1\":{\"results\":[\"1\"]}},"
                                 + "{\"SettingName\":\"SickRequestType\",\"SettingValue1\":{\"results\":[]}}]}}";

            var settings = await _repository.GetSynergySettings("HRM", new Dictionary<string, Type>
            {
                ["VacationRequestType"] = typeof(int),
                ["ShowWeekends"] = typeof(string),
                ["SickRequestType"] = typeof(int),
                ["ViewHourDay"] = typeof(bool)
            });

            var body = JObject.Parse(_client.Sent[0].Body)["InputMessage"];
            Assert.Equal("http://synergy.local/services/calvetro.action.rest.svc/GetSettings_Process", _client.Sent[0].Uri.ToString());
            Assert.Equal("HRM", (string)body["Module"]);
            Assert.Equal("VacationRequestType,ShowWeekends,SickRequestType,ViewHourDay", (string)body["Settings"]);
            Assert.Equal(5, settings["VacationRequestType"].Value);
            Assert.Equal("1", settings["ShowWeekends"].Value);
            Assert.Null(settings["SickRequestType"].Value);
            Assert.Null(settings["ViewHourDay"].Value);
        }

        [Fact]
        public async Task TranslationsOfTheUsersLanguageAreApplied()
        {
            _translations.AddTerms(new Dictionary<string, string> { ["36314"] = "Connection error." });
            _client.Reply = _ => "{\"d\":{\"results\":[{\"ID\":\"36314\",\"Description\":\"Verbindingsfout.\"}]}}";

            await _repository.InitialiseTranslations("NL");

            Assert.Equal("http://synergy.local/services/calvetro.entity.rest.svc/Translation?$filter=Language eq 'NL'", Uri.UnescapeDataString(_client.Sent[0].Uri.ToString()));
            Assert.Equal("Verbindingsfout.", _translations.GetTranslation("36314"));
        }
    }
}
