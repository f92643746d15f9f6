/*
 * Registers a "More" settings entry that opens the Synergy settings details page as a popover,
 * shown only when the server version is high enough.
 */
using System;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels;

namespace CyveTix.Synergy
{
	public class SynergySettingsExtension : ISettingsExtension
	{
		public string Caption => Translator.Translate("38529", "More");
		public string SubCaption => "";
		public Type DetailsPage => typeof(ISynergySettingsDetailsViewModel);
		public NavigationType NavigationType => NavigationType.Popopover;
		/// <summary>
		/// Resolves the application info on every read, so the entry is visible only while the
		/// server version is 502 or higher.
		/// </summary>
		public bool showSetting => IoC.Container.Resolve<IApplicationInfo>().ServerVersion >= 502;
	}
}
