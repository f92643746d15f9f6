/*
 * Backs a popup with one toggle for syncing mobile settings. The toggle is kept in device
 * preferences. Switching it on builds a UserSettings from the selected menu and startup view and
 * passes it to the running SynergyApplication to save. Switching it off saves null and drops the
 * app's copy.
 */
using CyveTix.Models;
using System.Linq;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels
{
	public class SynergySettingsDetailsViewModel : BasePopupViewModel, ISynergySettingsDetailsViewModel
	{
		private readonly ICoreSettings _settings;
		private readonly ICoreApplicationInfo _applicationInfo;

		public SynergySettingsDetailsViewModel(ICoreSettings settings, ICoreApplicationInfo applicationInfo)
		{
			_settings = settings;
			_applicationInfo = applicationInfo;

			SetTitle(Translator.Translate("38529", "More"));
			CanBeClosedViaSwipeDown = true;
			VerticalContentAlignment = LayoutOptions.End;
		}

		protected override void OnViewIsAppearing(object sender, System.EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);
			// The view has nothing to load, so the loading state is cleared as soon as it appears.
			IsLoading = false;
		}

		public string IntroText
		{
			get
			{
				return Translator.Translate("44126", "You can save your mobile settings like the menu and homepage in Synergy, so these are available for you when re-installing the app or after logging out of the app.");
			}
		}

		public string SyncSettingsText
		{
			get
			{
				return Translator.Translate("7759", "Synchronize");
			}
		}

		public bool UseSettings
		{
			get
			{
				return Preferences.Get("SyncUserSettings", false);
			}

			set
			{
				// Returning early when the stored value already matches avoids saving twice and
				// raising a needless change notification.
				if (UseSettings == value) return;

				Preferences.Set("SyncUserSettings", value);
				if (value)
				{
					var app = Xamarin.Forms.Application.Current as SynergyApplication;
					if (app != null)
					{
						try
						{
							var menuItems = "";
							// Selected items are joined in Order sequence with a trailing comma:
							// if B has Order 1 and A has Order 2, both selected, the result is
							// "B,A,".
							foreach(var menuItem in _applicationInfo.Menu.OrderBy(m => m.Order))
							{
								if(menuItem.Selected)
									menuItems += $"{menuItem.MenuItemIdentifier},";
							}

							// Only the startup view and menu items are filled, so the other
							// settings fields keep their defaults.
							app.UserSettings = new Models.UserSettings()
							{
								StartupMenuItem = _settings.StartupView,
								MenuItems = menuItems
							};
							app.SaveUserSettings(app.UserSettings);
						}
						catch
						{
						}
					}
				}
				else
				{
					var app = Xamarin.Forms.Application.Current as SynergyApplication;
					if (app != null)
					{
						try
						{
							// Saving null comes before clearing the in-memory copy.
							app.SaveUserSettings(null);
							app.UserSettings = null;
						}
						catch
						{
						}
					}
				}
				OnPropertyChanged();
			}
		}

	}
}
