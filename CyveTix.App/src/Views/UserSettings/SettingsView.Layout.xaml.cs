/*
 * Builds the user settings screen in code: a scrolling vertical stack of section headers and
 * tappable rows. Their text, icons, commands, enabled state and visibility all bind by property
 * name to the inherited binding context. CreateSettingsSections assembles the sections in display
 * order, using CreateHeader and CreateSettingRow for most entries, and stores the notification
 * list in the PushOptions field so InitializeComponent can give it an item template afterwards.
 * Every generic row ends with a chevron image, whose bound stream the nested converter turns into
 * an image source.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;
using CyveTix.App.ViewModels.UserSettings;

namespace CyveTix.App.Views.UserSettings
{
    public partial class SettingsView : ContentView
    {
        /// <summary>
        /// Notification list. It stays null until CreateSettingsSections runs, which is why
        /// InitializeComponent sets its item template only after Content has been built.
        /// </summary>
        private StackLayout PushOptions;

        /// <summary>
        /// There is no SettingsView.xaml: the screen is built here from the settings sections,
        /// with NotificationCellTemplate for the notification rows.
        /// </summary>
        private void InitializeComponent()
        {
            Content = new ScrollView { Content = CreateSettingsSections() };
            BindableLayout.SetItemTemplate(PushOptions, new DataTemplate(() => new NotificationCellTemplate().LoadDataTemplate()));
        }

        /// <summary>
        /// Returns the root stack with zero spacing, so rows sit flush. nameof only supplies the
        /// property names; bindings resolve by string at runtime, so a path the binding context
        /// lacks leaves the target property at its default value.
        /// </summary>
        private View CreateSettingsSections()
        {
            var sections = new StackLayout { Spacing = 0 };

            sections.Children.Add(CreateHeader(nameof(SettingsViewModel.MenuSettingsHeader)));
            // With no icon and no enabled path, this row has only text and a chevron and stays
            // enabled. Only its visibility follows ShowHomePageOptions.
            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.HomePageLabel), nameof(SettingsViewModel.HomePageSubLabel), null, nameof(SettingsViewModel.HomePageCommand), null, nameof(SettingsViewModel.ShowHomePageOptions)));
            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.MenuEntriesLabel), nameof(SettingsViewModel.MenuEntriesSubLabel), null, nameof(SettingsViewModel.MenuEntriesCommand), null, null));
            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.AppearanceLabel), nameof(SettingsViewModel.AppearanceSubLabel), null, nameof(SettingsViewModel.AppearanceCommand), null, nameof(SettingsViewModel.IsAppearanceVisible)));
            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.MenuTypeLabel), nameof(SettingsViewModel.MenuTypeSubLabel), null, nameof(SettingsViewModel.MenuTypeCommand), null, null));
            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.MenuCustomizationDescription), nameof(SettingsViewModel.MenuCustomizationSubDescription), null, nameof(SettingsViewModel.FilterCommand), null, nameof(SettingsViewModel.IsFilterVisible)));

            var pinRow = CreateSettingRow(nameof(SettingsViewModel.PinLabel), nameof(SettingsViewModel.PinSubLabel), null, nameof(SettingsViewModel.SecurityCommand), null, null);
            sections.Children.Add(pinRow);

            // The header and list share one stack, so IsNotificationsVisible hides both together;
            // an empty list alone would still leave the header showing.
            var notifications = new StackLayout { Spacing = 0 };
            notifications.SetBinding(VisualElement.IsVisibleProperty, nameof(SettingsViewModel.IsNotificationsVisible));
            notifications.Children.Add(CreateHeader(nameof(SettingsViewModel.NotificationsHeader)));
            // Must be assigned here, before InitializeComponent calls SetItemTemplate on it.
            PushOptions = new StackLayout { Spacing = 0 };
            PushOptions.SetBinding(BindableLayout.ItemsSourceProperty, nameof(SettingsViewModel.PushOptions));
            notifications.Children.Add(PushOptions);
            sections.Children.Add(notifications);

            // The default-app rows are the only ones passing icon and enabled paths, so each gets
            // an image in column 0 and an IsEnabled binding.
            var defaultApps = new StackLayout { Spacing = 0 };
            defaultApps.SetBinding(VisualElement.IsVisibleProperty, nameof(SettingsViewModel.IsDefaultAppsVisible));
            defaultApps.Children.Add(CreateHeader(nameof(SettingsViewModel.DefaultAppsHeader)));
            defaultApps.Children.Add(CreateSettingRow(
                nameof(SettingsViewModel.EmailLabel),
                nameof(SettingsViewModel.EmailSubLabel),
                nameof(SettingsViewModel.EmailIcon),
                nameof(SettingsViewModel.EmailCommand),
                nameof(SettingsViewModel.IsEmailEnabled),
                nameof(SettingsViewModel.IsEmailVisible)));
            defaultApps.Children.Add(CreateSettingRow(
                nameof(SettingsViewModel.NavigationLabel),
                nameof(SettingsViewModel.NavigationSubLabel),
                nameof(SettingsViewModel.NavigationIcon),
                nameof(SettingsViewModel.NavigationCommand),
                nameof(SettingsViewModel.IsNavigationEnabled),
                nameof(SettingsViewModel.IsNavigationVisible)));
            sections.Children.Add(defaultApps);

            sections.Children.Add(CreateHeader(nameof(SettingsViewModel.LegalHeader)));
            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.EulaLabel), null, null, nameof(SettingsViewModel.EulaCommand), null, null));

            // A one-unit separator bound to the same IsPrivacyVisible as the privacy row, so the
            // line disappears whenever the row does.
            var privacySeparator = new BoxView { HeightRequest = 1 };
            privacySeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(SettingsViewModel.IsPrivacyVisible));
            sections.Children.Add(privacySeparator);
            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.PrivacyLabel), null, null, nameof(SettingsViewModel.PrivacyCommand), null, nameof(SettingsViewModel.IsPrivacyVisible)));

            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.LicensesLabel), null, null, nameof(SettingsViewModel.LicensesCommand), null, null));

            sections.Children.Add(CreateHeader(nameof(SettingsViewModel.AboutHeader)));
            // App name and version are plain labels with no command or visibility binding, so they
            // always show.
            var appName = new Label();
            appName.SetBinding(Label.TextProperty, nameof(SettingsViewModel.AppName));
            sections.Children.Add(appName);
            var appVersion = new Label();
            appVersion.SetBinding(Label.TextProperty, nameof(SettingsViewModel.AppVersion));
            sections.Children.Add(appVersion);

            // Built by hand instead of through CreateSettingRow. It is a single label in a grid
            // with no column definitions, so it has no sub-label, icon or chevron, yet it is
            // tappable and can be hidden like the generic rows.
            var versionHistoryRow = new Grid();
            var versionHistoryTap = new TapGestureRecognizer();
            versionHistoryTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SettingsViewModel.VersionHistoryCommand));
            versionHistoryRow.GestureRecognizers.Add(versionHistoryTap);
            versionHistoryRow.SetBinding(VisualElement.IsVisibleProperty, nameof(SettingsViewModel.IsVersionHistoryVisible));
            var versionHistoryLabel = new Label { VerticalOptions = LayoutOptions.Center };
            versionHistoryLabel.SetBinding(Label.TextProperty, nameof(SettingsViewModel.VersionHistoryLabel));
            versionHistoryRow.Children.Add(versionHistoryLabel);
            sections.Children.Add(versionHistoryRow);

            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.ResetTipsLabel), null, null, nameof(SettingsViewModel.ResetTipsCommand), null, nameof(SettingsViewModel.IsResetTipsVisible)));
            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.FeedbackLabel), null, null, nameof(SettingsViewModel.FeedbackCommand), null, nameof(SettingsViewModel.IsFeedbackVisible)));
            sections.Children.Add(CreateSettingRow(nameof(SettingsViewModel.LogoutLabel), null, null, nameof(SettingsViewModel.LogoutCommand), null, null));

            return sections;
        }

        /// <summary>
        /// Its text comes entirely from the binding at headerPath; only the bold style is fixed
        /// here.
        /// </summary>
        private static Label CreateHeader(string headerPath)
        {
            var header = new Label { FontAttributes = FontAttributes.Bold };
            header.SetBinding(Label.TextProperty, headerPath);
            return header;
        }

        /// <summary>
        /// Columns are auto, star and auto: optional icon, then the text stack taking the remaining
        /// width, then the chevron. A null path skips that feature. Null enabledPath or visiblePath
        /// leaves the row at the default enabled and visible state. Null commandPath adds no tap
        /// handling, null iconPath leaves column 0 empty, and null subLabelPath gives one text
        /// line. Only labelPath is always bound, e.g. the EULA row passes just label and command.
        /// </summary>
        private static Grid CreateSettingRow(string labelPath, string subLabelPath, string iconPath, string commandPath, string enabledPath, string visiblePath)
        {
            var row = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            if (enabledPath != null)
            {
                row.SetBinding(VisualElement.IsEnabledProperty, enabledPath);
            }

            if (commandPath != null)
            {
                // The recognizer is attached to the whole grid, so a tap anywhere in the row,
                // chevron included, runs the bound command.
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
                row.GestureRecognizers.Add(tap);
            }

            if (visiblePath != null)
            {
                row.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            }

            if (iconPath != null)
            {
                var icon = new Image { VerticalOptions = LayoutOptions.Center };
                icon.SetBinding(Image.SourceProperty, iconPath);
                row.Children.Add(icon, 0, 0);
            }

            var texts = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            var label = new Label();
            label.SetBinding(Label.TextProperty, labelPath);
            texts.Children.Add(label);
            if (subLabelPath != null)
            {
                // The platform's Small named size makes the sub-label smaller than the main label,
                // which keeps the default size.
                var subLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                subLabel.SetBinding(Label.TextProperty, subLabelPath);
                texts.Children.Add(subLabel);
            }
            row.Children.Add(texts, 1, 0);

            // Added to every row whatever the arguments. ChevronIcon is expected to be a Stream
            // and goes through the converter, which creates a new converter instance for each row.
            var chevron = new Image { VerticalOptions = LayoutOptions.Center };
            chevron.SetBinding(Image.SourceProperty, new Binding(nameof(SettingsViewModel.ChevronIcon), converter: new StreamToImageSourceConverter()));
            row.Children.Add(chevron, 2, 0);

            return row;
        }

        /// <summary>
        /// One-way converter from a Stream to an ImageSource, used for the chevron binding.
        /// </summary>
        private sealed class StreamToImageSourceConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Anything that is not a Stream, null included, yields null, so the chevron shows
                // no image.
                if (!(value is Stream stream)) return null;
                // The stream is copied into a byte array once per conversion. The factory below
                // then opens a fresh MemoryStream over those bytes each time it is called, so the
                // image source can be loaded repeatedly without reading the original stream again.
                var bytes = Helpers.Utilities.StreamToByteArray(stream);
                return ImageSource.FromStream(() => new MemoryStream(bytes));
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The chevron binding only flows from source to image, so converting back is not
                // supported.
                throw new NotSupportedException();
            }
        }
    }
}
