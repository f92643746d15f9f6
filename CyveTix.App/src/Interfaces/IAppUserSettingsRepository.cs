/*
 * Repository contract, extending IBaseRepository, for loading and saving a user's app settings,
 * filter settings included; the load and save calls are asynchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Online.Models;
using CyveTix.Repositories;

namespace CyveTix.App.Interfaces
{
	public interface IAppUserSettingsRepository : IBaseRepository
	{
		bool HasNext { get; set; }

		/// <summary>
		/// The value is passed as an object, with its Type given as the last argument.
		/// </summary>
		Task SaveAppUserSetting(string key, object value, Type T);

        Task<List<AppUserSetting>> GetAppUserSettings();

        Task SaveAppUserSettingFilter(string key, FilterSetting value);
	}
}
