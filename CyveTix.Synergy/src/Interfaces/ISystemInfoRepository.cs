/*
 * Declares server calls used around login and startup: server info, user info for a given server
 * version, translations for a language, a ping of a URL, a service handler check, a local database
 * reset and settings for one module.
 */
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveTix.Synergy.Interfaces
{
    public interface ISystemInfoRepository
    {
        Task<ServerInfo> GetServerInfo();

        Task<UserInfo> GetUserInfo(double serverVersion);

        Task InitialiseTranslations(string language);

        Task<PingResult> PingAsync(string url, UserAgentBuilder userAgentBuilder);

        Task<bool> CheckSvcHandler();

        void ResetDatabase();

        /// <summary>
        /// Each entry maps a setting name to a Type.
        /// </summary>
        Task<SynergySettingsCollection> GetSynergySettings(string module, Dictionary<string, Type> settings);
    }
}
