using CyveTix.App.Themes;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// The colour themes: which resource dictionary each theme uses, and swapping the active one
    /// in the application's resources.
    /// </summary>
    public static class ThemeHelper
    {
        public enum Theme
        {
            None,
            Default,
            Classic,
            Light,
            Dark,
            Blue,
            Green,
            GreenLight,
            ContrastLight,
            ContrastDark,
            Red,
            Red_Dark,
            Synergy,
            System,
            Switch,
            AppSelection,
            ZenvaviaSameAsSystem
        }

        private static Theme _currentTheme = Theme.None;
        private static ResourceDictionary _currentDictionary;

        public static Theme GetCurrentTheme()
        {
            return _currentTheme;
        }

        public static bool SystemIsDarkMode()
        {
            return Application.Current?.RequestedTheme == OSAppTheme.Dark;
        }

        public static bool ThemeIsBasedOnDark(Theme theme)
        {
            switch (theme)
            {
                case Theme.Dark:
                case Theme.ContrastDark:
                case Theme.Red_Dark:
                    return true;
                case Theme.System:
                case Theme.Switch:
                case Theme.ZenvaviaSameAsSystem:
                    return SystemIsDarkMode();
                default:
                    return false;
            }
        }

        /// <summary>
        /// The status bar follows the theme's light or dark base.
        /// </summary>
        public static Theme GetStatusBarTheme(Theme theme)
        {
            return ThemeIsBasedOnDark(theme) ? Theme.Dark : Theme.Light;
        }

        /// <summary>
        /// The framework's resource dictionary for a theme; themes that follow the system pick the
        /// light or dark one.
        /// </summary>
        public static ResourceDictionary GetClassForTheme(Theme theme)
        {
            switch (theme)
            {
                case Theme.Light:
                    return new LightTheme();
                case Theme.Dark:
                case Theme.Red_Dark:
                    return new DarkTheme();
                case Theme.Blue:
                    return new BlueTheme();
                case Theme.Green:
                case Theme.GreenLight:
                    return new GreenTheme();
                case Theme.ContrastLight:
                    return new ContrastLightTheme();
                case Theme.ContrastDark:
                    return new ContrastDarkTheme();
                case Theme.System:
                case Theme.Switch:
                case Theme.ZenvaviaSameAsSystem:
                    return SystemIsDarkMode() ? new DarkTheme() : new LightTheme();
                default:
                    return new ClassicTheme();
            }
        }

        public static string GetNameOfTheme(Theme theme)
        {
            switch (theme)
            {
                case Theme.Light:
                    return Translator.TranslateToDo("Light");
                case Theme.Dark:
                    return Translator.TranslateToDo("Dark");
                case Theme.System:
                case Theme.Switch:
                case Theme.ZenvaviaSameAsSystem:
                    return Translator.TranslateToDo("Same as system");
                case Theme.AppSelection:
                    return Translator.TranslateToDo("App selection");
                default:
                    return theme.ToString();
            }
        }

        /// <summary>
        /// Makes the theme active: its dictionary (the app's own when given) replaces the one of
        /// the previous theme in the application's resources.
        /// </summary>
        public static void SetTheme(Theme theme, ResourceDictionary resources)
        {
            var applicationResources = Application.Current?.Resources;
            if (applicationResources == null)
            {
                return;
            }

            var dictionary = resources ?? GetClassForTheme(theme);
            if (_currentDictionary != null)
            {
                applicationResources.MergedDictionaries.Remove(_currentDictionary);
            }
            applicationResources.MergedDictionaries.Add(dictionary);
            _currentDictionary = dictionary;
            _currentTheme = theme;
        }

        /// <summary>
        /// Writes the font sizes of Values.xaml into the application's resources again, so text
        /// picks up a changed Values dictionary after the app comes back.
        /// </summary>
        public static void UpdateFontSizes()
        {
            var applicationResources = Application.Current?.Resources;
            if (applicationResources == null)
            {
                return;
            }

            var values = new Values();
            foreach (var key in values.Keys)
            {
                if (key.StartsWith("FontSize"))
                {
                    applicationResources[key] = values[key];
                }
            }
        }
    }
}
