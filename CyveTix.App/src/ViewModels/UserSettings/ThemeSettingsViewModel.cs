/*
 * Builds the list of themes the user can pick and preselects the stored one. When the user picks
 * another, it is stored and applied. Listeners are then told through MessagingCenter and through
 * the ThemeChanged event, and the drawer closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Views.UserSettings;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.UserSettings
{
    /// <summary>
    /// A theme the user can pick.
    /// </summary>
    public class ThemeItem
    {
        public ThemeItem(ThemeHelper.Theme theme)
        {
            Theme = theme;
        }

        public ThemeHelper.Theme Theme { get; }

        /// <summary>
        /// The list below also uses this name to drop duplicate themes.
        /// </summary>
        public string Name => ThemeHelper.GetNameOfTheme(Theme);
    }

    /// <summary>
    /// The appearance drawer: the app's own theme, light, dark or the system's, each name once (the
    /// app's own where it follows the system). A choice is stored, applied at once and announced with
    /// "ThemeChanged".
    /// </summary>
    public class ThemeSettingsViewModel : BasePopupViewModel, IThemeSettingsViewModel
    {
        private readonly ICoreSettings _settings;
        private readonly ICoreApplicationInfo _applicationInfo;
        private ThemeItem _selectedTheme;

        public event Action ThemeChanged;

        public ThemeSettingsViewModel(ICoreSettings settings, ICoreApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "ThemeSettings";
            Title = Translator.Translate("37009", "Theme");
            _settings = settings;
            _applicationInfo = applicationInfo;

            // DistinctBy keeps the first theme for each name. So the app's default theme wins over
            // a Light, Dark or System entry that has the same name.
            Themes = new[] { applicationInfo.DefaultTheme, ThemeHelper.Theme.Light, ThemeHelper.Theme.Dark, ThemeHelper.Theme.System }
                .DistinctBy(ThemeHelper.GetNameOfTheme)
                .Select(theme => new ThemeItem(theme))
                .ToList();
            // The stored setting is matched against each theme's int value. The selection is null
            // when no listed theme matches.
            _selectedTheme = Themes.FirstOrDefault(item => (int)item.Theme == settings.SelectedTheme);
        }

        public List<ThemeItem> Themes { get; }

        public ThemeItem SelectedTheme
        {
            get => _selectedTheme;
            set
            {
                // A null value or the item already selected is ignored, so setting the same
                // selection again neither reapplies the theme nor closes the drawer.
                if (value == null || value == _selectedTheme)
                {
                    return;
                }

                _selectedTheme = value;
                OnPropertyChanged();
                ApplyTheme(value.Theme);
            }
        }

        public async void PassView(ThemeSettingsView view)
        {
            await view.Init();
        }

        private async void ApplyTheme(ThemeHelper.Theme theme)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ThemeSelected" + theme);
            _settings.SelectedTheme = (int)theme;
            ThemeHelper.SetTheme(theme, _applicationInfo.GetCustomTheme(theme));
            // The message goes out only if the application implements IThemeChanged; the
            // ThemeChanged event is raised either way.
            if (Application.Current is IThemeChanged application)
            {
                MessagingCenter.Send(application, "ThemeChanged");
            }
            ThemeChanged?.Invoke();
            await Close(true);
        }
    }
}
