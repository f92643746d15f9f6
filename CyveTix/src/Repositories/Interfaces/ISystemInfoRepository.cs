/*
 * Contract for system-level calls to the server: getting server and user info, loading
 * translations for a language, pinging a URL, checking the entity service, resetting the database
 * and reading settings for a module.
 */
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.Helpers.Collections;
using CyveTix.Models;

namespace CyveTix.Repositories.Interfaces
{
    public interface ISystemInfoRepository
    {
        Task<ServerInfo> GetServerInfo();
        Task<UserInfo> GetUserInfo(double serverVersion);
        Task InitialiseTranslations(string language);
        Task<PingResult> PingAsync(string url, UserAgentBuilder userAgentBuilder);
        /// <summary>
        /// True when the server's entity service answers.
        /// </summary>
        Task<bool> CheckSvcHandler();
        Task ResetDatabase();
        /// <summary>
        /// Each key in settings is paired with a Type, and the call returns a
        /// SynergySettingsCollection for the given module.
        /// </summary>
        Task<SynergySettingsCollection> GetSynergySettings(string module, System.Collections.Generic.Dictionary<string, System.Type> settings);
    }
}
