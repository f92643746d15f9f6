/*
 * Lets the user choose which navigation menu entry opens at startup. On initialization it builds
 * one selectable cell for each NavigationMenuItem in the application menu, ordered by Order, and
 * marks the cell matching the stored StartupView. Tapping a cell, through its GhostTapped event,
 * moves the selection and writes the cell's identifier to the settings. The tap also tries to
 * persist the identifier as the HomePage user setting and, when the SyncUserSettings preference is
 * on, broadcasts StartupViewChanged over MessagingCenter. _selectedHomePageCell is the state that
 * loading and tap handling share.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DryIoc;
using Xamarin.Essentials;
using Xamarin.Forms;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.App.ViewModels.UserSettings
{
	public class HomepageSettingsViewModel : BaseViewModel, IHomepageSettingsViewModel
	{
		private readonly ICoreApplicationInfo _applicationInfo;
		private readonly ICoreSettings _settings;
		private SelectableCellModel _selectedHomePageCell;
		private TitlebarViewModel _titlebar;
		private ObservableCollection<SelectableCellModel> _homePageOptions;

		public TitlebarViewModel Titlebar
		{
			get => _titlebar;
			set => SetProperty(ref _titlebar, value);
		}

		public ObservableCollection<SelectableCellModel> HomePageOptions
		{
			get => _homePageOptions;
			set => SetProperty(ref _homePageOptions, value);
		}

		/// <summary>
		/// Deselecting the previous cell first keeps at most one cell marked; a null cell clears
		/// the reference and nothing gets selected or saved.
		/// </summary>
		private void HandleTapCommand(SelectableCellModel cell)
		{
			_selectedHomePageCell?.DeSelect();
			_selectedHomePageCell = cell;

			if (cell != null)
			{
				cell.Select();
				// The setting is updated before the repository call, so StartupView changes even
				// when that save throws and the exception is swallowed.
				_settings.StartupView = cell.Identifier;

				try
				{
					// using the locator because in case of an exception everything should keep working
					IoC.Container.Resolve<IAppUserSettingsRepository>(IfUnresolved.Throw)
						?.SaveAppUserSetting("HomePage", cell.Identifier, typeof(string));
				}
				catch (Exception)
				{
					// do nothing
				}

				// The preference defaults to false when it has never been stored, so no message is
				// sent in that case.
				if (Preferences.Get("SyncUserSettings", false))
				{
					MessagingCenter.Instance.Send<IHomepageSettingsViewModel, string>(this, "StartupViewChanged", cell.Identifier);
				}
			}
		}

		public HomepageSettingsViewModel(ICoreApplicationInfo applicationInfo, ICoreSettings settings)
		{
			Titlebar = new TitlebarViewModel(Translator.Translate("22512", "Homepage"), true);
			Titlebar.SetSubTitle(Translator.Translate("43659", "Choose your homepage"));

			_applicationInfo = applicationInfo;
			_settings = settings;
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			LoadHomePages();
			IsLoading = false;
		}

		private void LoadHomePages()
		{
			HomePageOptions = new ObservableCollection<SelectableCellModel>();

			var menuItems = _applicationInfo.Menu.OrderBy(x => x.Order);
			foreach (var item in menuItems)
			{
				if (item is NavigationMenuItem navigation)
				{
					var page = new SelectableCellModel(Translator.Translate(navigation.TermId, navigation.Caption), navigation.Identifier, navigation.IconSource);

					// With an empty StartupView, the first item in Order matches and its
					// identifier is stored, after which later items fail the test; for example
					// items A (Order 1) and B (Order 2) leave A selected and StartupView set to A.
					if (navigation.Identifier.Equals(_settings.StartupView) || string.IsNullOrEmpty(_settings.StartupView))
					{
						page.Select();
						_selectedHomePageCell = page;
						_settings.StartupView = page.Identifier;
					}

					page.GhostTapped += Cell_GhostTapped;
					HomePageOptions.Add(page);
				}
			}

			// Reached when StartupView names no item in the menu: the first cell is marked
			// selected, but StartupView is left unchanged here.
			if (_selectedHomePageCell == null)
			{
				_selectedHomePageCell = HomePageOptions.FirstOrDefault();
				_selectedHomePageCell?.Select();
			}
		}

		private void Cell_GhostTapped(object sender, EventArgs e)
		{
			// A sender that is not a SelectableCellModel becomes null, which HandleTapCommand
			// treats as clearing the selection.
			var cell = sender as SelectableCellModel;
			HandleTapCommand(cell);
		}
	}
}
