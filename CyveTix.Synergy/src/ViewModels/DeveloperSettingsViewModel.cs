/*
 * Adds diagnostic tools on top of the regular settings screen. There are commands to send a test
 * notification, unregister push channels, clear the image cache, forget which tips were read,
 * handle themes, and preview a tooltip with a chosen layout. The constructor creates the commands
 * once. It also fills the option lists and default selections that the tooltip preview reads, so a
 * preview works before anything is edited. Delay, margin and rotation are bound as strings and
 * parsed only when their command runs, and unparsable input falls back to zero.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels
{
    /// <summary>
    /// Reuses SettingsViewModel's constructor and settings storage. Every command except
    /// TipShowCommand is get-only and fixed at construction.
    /// </summary>
    public class DeveloperSettingsViewModel : SettingsViewModel, ISettingsViewModel
    {
        public DeveloperSettingsViewModel(INavigationService navigationService, 
            ISettingsDataSource settings, 
            IApplicationInfo applicationInfo, 
            ISecurityHandler securityHandler, 
            IConnection connection)
            : base(navigationService, settings, applicationInfo, securityHandler, connection)
        {
            NotificationSendCommand = new Command(HandleNotificationSendCommand);
            UnregisterPushChannelsCommand = new Command(HandleUnregisterPushChannels);
            ClearImageCacheCommand = new Command(ClearImageCache);

            // Tooltips
            ResetTipsCommand = new Command(HandleResetTuturialsCommand);
            

            // Themes
            ThemeEnableCommand = new Command(HandleThemeEnableCommand);
            ThemeClassicCommand = new Command(HandleThemeClassicCommand);

            // Tooltips
            TipShowCommand = new Command<string>(HandleTipShowCommand);
            // These lists are the choices offered for the preview. TipIconAlign leaves out
            // FillAndExpand, so icon alignment is limited to Start, Center and End.
            TipDirections = new List<TipHelper.TipDirection>
            {
                TipHelper.TipDirection.None,
                TipHelper.TipDirection.Top,
                TipHelper.TipDirection.Left,
                TipHelper.TipDirection.Bottom,
                TipHelper.TipDirection.Right,
                TipHelper.TipDirection.Center
            };
            TipHorizontal = new List<LayoutOptions>
            {
                LayoutOptions.Start,
                LayoutOptions.Center,
                LayoutOptions.End,
                LayoutOptions.FillAndExpand
            };
            TipVertical = new List<LayoutOptions>
            {
                LayoutOptions.Start,
                LayoutOptions.Center,
                LayoutOptions.End,
                LayoutOptions.FillAndExpand
            };
            TipIconAlign = new List<LayoutOptions>
            {
                LayoutOptions.Start,
                LayoutOptions.Center,
                LayoutOptions.End
            };

            // With these defaults the margin string parses to a zero Thickness, rotation is 0 and
            // every placement is centred, so a first preview appears centred with no offset.
            TipMargin = "0,0,0,0";
            TipRotation = "0";
            TipSelectedDirection = TipHelper.TipDirection.Center;
            TipSelectedHorizontal = LayoutOptions.Center;
            TipSelectedVertical = LayoutOptions.Center;
            TipSelectedIconAlign = LayoutOptions.Center;
        }

        #region Properties

        string notificationTestLabel;
        public string NotificationTestLabel
        {
            get => notificationTestLabel;
            set
            {
                if (string.Equals(notificationTestLabel, value, StringComparison.Ordinal))
                    return;

                notificationTestLabel = value;
                OnPropertyChanged();
            }
        }

        string notificationTestSubLabel;
        public string NotificationTestSubLabel
        {
            get => notificationTestSubLabel;
            set
            {
                if (string.Equals(notificationTestSubLabel, value, StringComparison.Ordinal))
                    return;

                notificationTestSubLabel = value;
                OnPropertyChanged();
            }
        }

        string notificationDelay;
        /// <summary>
        /// Delay in milliseconds, kept as typed text; HandleNotificationSendCommand parses it, so
        /// non-numeric text means no delay.
        /// </summary>
        public string NotificationDelay
        {
            get => notificationDelay;
            set
            {
                if (string.Equals(notificationDelay, value, StringComparison.Ordinal))
                    return;

                notificationDelay = value;
                OnPropertyChanged();
            }
        }


        // Properties for Tooltips

        string tipText;
        public string TipText
        {
            get => tipText;
            set
            {
                if (string.Equals(tipText, value, StringComparison.Ordinal))
                    return;

                tipText = value;
                OnPropertyChanged();
            }
        }

        string tipRotation;
        public string TipRotation
        {
            get => tipRotation;
            set
            {
                if (string.Equals(tipRotation, value, StringComparison.Ordinal))
                    return;

                tipRotation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Accepts one number for all sides, two as horizontal and vertical, or four as left, top,
        /// right and bottom; HandleTipShowCommand does the parsing.
        /// </summary>
        string tipMargin;
        public string TipMargin
        {
            get => tipMargin;
            set
            {
                if (string.Equals(tipMargin, value, StringComparison.Ordinal))
                    return;

                tipMargin = value;
                OnPropertyChanged();
            }
        }

        List<TipHelper.TipDirection> tipDirections;
        public List<TipHelper.TipDirection> TipDirections
        {
            get => tipDirections;
            set
            {
                // Lists are compared by reference, so assigning a different list with equal
                // contents still raises a notification.
                if (Equals(TipDirections, value))
                    return;

                tipDirections = value;
                OnPropertyChanged();
            }
        }

        List<LayoutOptions> tipHorizontal;
        public List<LayoutOptions> TipHorizontal
        {
            get => tipHorizontal;
            set
            {
                if (Equals(TipHorizontal, value))
                    return;

                tipHorizontal = value;
                OnPropertyChanged();
            }
        }

        List<LayoutOptions> tipVertical;
        public List<LayoutOptions> TipVertical
        {
            get => tipVertical;
            set
            {
                if (Equals(TipVertical, value))
                    return;

                tipVertical = value;
                OnPropertyChanged();
            }
        }

        List<LayoutOptions> tipIconAlign;
        public List<LayoutOptions> TipIconAlign
        {
            get => tipIconAlign;
            set
            {
                if (Equals(TipIconAlign, value))
                    return;

                tipIconAlign = value;
                OnPropertyChanged();
            }
        }

        LayoutOptions tipSelectedHorizontal;
        public LayoutOptions TipSelectedHorizontal
        {
            get => tipSelectedHorizontal;
            set
            {
                // LayoutOptions is a struct, so selections are compared by value through the
                // default equality comparer.
                if (EqualityComparer<LayoutOptions>.Default.Equals(tipSelectedHorizontal, value))
                    return;

                tipSelectedHorizontal = value;
                OnPropertyChanged();
            }
        }

        LayoutOptions tipSelectedVertical;
        public LayoutOptions TipSelectedVertical
        {
            get => tipSelectedVertical;
            set
            {
                if (EqualityComparer<LayoutOptions>.Default.Equals(tipSelectedVertical, value))
                    return;

                tipSelectedVertical = value;
                OnPropertyChanged();
            }
        }


        LayoutOptions tipSelectedIconAlign;
        public LayoutOptions TipSelectedIconAlign
        {
            get => tipSelectedIconAlign;
            set
            {
                if (EqualityComparer<LayoutOptions>.Default.Equals(tipSelectedIconAlign, value))
                    return;

                tipSelectedIconAlign = value;
                OnPropertyChanged();
            }
        }

        TipHelper.TipDirection tipSelectedDirection;
        public TipHelper.TipDirection TipSelectedDirection
        {
            get => tipSelectedDirection;
            set
            {
                if (tipSelectedDirection == value)
                    return;

                tipSelectedDirection = value;
                OnPropertyChanged();
            }
        }

        // Reset Tips Command
        public ICommand ResetTipsCommand { get; }

        // Remove Push Notification Channel Command
        public ICommand UnregisterPushChannelsCommand { get; }

        // Test push notification command
        public ICommand NotificationSendCommand { get; }

        // Clear Image Cache Command
        public ICommand ClearImageCacheCommand { get; }

        // Tip show command
        ICommand tipShowCommand;
        /// <summary>
        /// Unlike the other commands this one has a notifying setter, so it can be replaced after
        /// construction.
        /// </summary>
        public ICommand TipShowCommand
        {
            get => tipShowCommand;
            set
            {
                if (Equals(tipShowCommand, value))
                    return;

                tipShowCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand ThemeEnableCommand { get; }

        public ICommand ThemeClassicCommand { get; }

        #endregion Properties
        
        /// <summary>
        /// The confirmation message is awaited only after the synchronous cache clear has returned.
        /// </summary>
        async void ClearImageCache()
        {
            ImageLoader.Clear();
            await Utilities.ShowMessage("Image Cache Cleared!");
        }

        async void HandleUnregisterPushChannels()
        {
            // PushIdentifier is read from the running application; if Current is not an
            // CalvetroApplication, null is passed to Unregister.
            var application = Xamarin.Forms.Application.Current as CalvetroApplication;
            // Resolved on each invocation. When the container or the resolved service is null,
            // nothing is unregistered and no message appears.
            var unregistrator = IoC.Container?.Resolve<IPushUnregistrator>();
            if (unregistrator != null)
            {
                unregistrator.Unregister(application?.PushIdentifier);

                await Utilities.ShowMessage("Push channels unregistered!. Please login again or restart App to re-register!");
            }
        }

        void HandleNotificationSendCommand()
        {
            // A blank label is replaced with sample text and written back to the property, so the
            // bound field shows it as well.
            if (string.IsNullOrWhiteSpace(NotificationTestLabel))
            {
                NotificationTestLabel = "This is a notification!";
            }

            var delay = 0;
            // int.TryParse writes 0 on failure. Empty text or "abc" gives an immediate
            // notification, while "1500" waits 1500 ms.
            int.TryParse(NotificationDelay, out delay);

            // Every test uses identifier 0 and auto-close, so repeated tests share one identifier.
            NotificationService.ShowNotificationBarOnly(NotificationTestLabel, NotificationTestSubLabel, identifier: 0, delayInMilliseconds: delay, noAutoClose: false);
        }

        void HandleResetTuturialsCommand()
        {
            // Assigns a new empty list through the settings setter rather than clearing the
            // existing list in place.
            _settings.TipsRead = new List<string>();
        }

        void HandleThemeEnableCommand()
        {
            IsAppearanceVisible = true;

            // SelectedTheme is stored as an int and cast to the enum here;
            // HandleThemeClassicCommand writes the same int form.
            ThemeHelper.Theme theme = (ThemeHelper.Theme)_settings.SelectedTheme;
            AppearanceSubLabel = ThemeHelper.GetNameOfTheme(theme);
        }

        void HandleThemeClassicCommand()
        {
            // The Default theme is applied first and its int value is saved next, so the stored
            // selection matches the applied theme.
            ThemeHelper.SetTheme(ThemeHelper.Theme.Default, null);
            _settings.SelectedTheme = (int)ThemeHelper.Theme.Default;
        }

        /// <summary>
        /// Method which is called when the showtip button has been pressed.
        /// </summary>
        public void HandleTipShowCommand(string param)
        {

            // Blank text is replaced and written back to TipText, so the preview always has
            // content.
            if (string.IsNullOrWhiteSpace(TipText))
            {
                TipText = "Protip: actually add a text to display in the tooltip, next time!";
            }

            var thickness = new Thickness(0);
            // Traced examples. "0,0,0,0" gives four parts, all zero. "10,5" gives Left=Right=10
            // and Top=Bottom=5. "8" is one part, skipped by both branches, then parsed below as
            // Thickness(8). "1,2,3" matches neither branch and is not an int, so the zero
            // Thickness stays. Any part that fails to parse leaves its side at 0.
            var items = TipMargin.Split(',');
            if (items.Length == 4)
            {
                if (int.TryParse(items[0], out int left))
                {
                    thickness.Left = left;
                }
                if (int.TryParse(items[1], out int top))
                {
                    thickness.Top = top;
                }
                if (int.TryParse(items[2], out int right))
                {
                    thickness.Right = right;
                }
                if (int.TryParse(items[3], out int bottom))
                {
                    thickness.Bottom = bottom;
                }
            }

            if (items.Length == 2)
            {
                if (int.TryParse(items[0], out int leftright))
                {
                    thickness.Left = thickness.Right = leftright;
                }
                if (int.TryParse(items[1], out int topbottom))
                {
                    thickness.Top = thickness.Bottom = topbottom;
                }
            }

            // Runs after the split branches and overrides them only when the whole text is a
            // single integer; integer parsing rejects commas, so it never applies to
            // comma-separated input.
            if (int.TryParse(TipMargin, out int margin))
            {
                thickness = new Thickness(margin);
            }

            var rotation = 0;
            // Non-numeric rotation falls back to 0 because TryParse writes 0 on failure.
            int.TryParse(TipRotation, out rotation); 

            // Earlier tips are removed first so previews do not accumulate; both calls below use
            // the fixed id "TEST".
            RemoveAllTips();
            // Only the exact, case-sensitive value "MENU" routes to the menu variant. Any other
            // value, including null, uses ShowTip.
            if (param != null && param.Equals("MENU"))
            {
                ShowTipInMenu("TEST", TipText, TipSelectedHorizontal, TipSelectedVertical, thickness, TipSelectedDirection, TipSelectedIconAlign, rotation);
            }
            else
            {
                ShowTip("TEST", TipText, TipSelectedHorizontal, TipSelectedVertical, thickness, TipSelectedDirection, TipSelectedIconAlign, rotation);
            }
        }
    }
}
