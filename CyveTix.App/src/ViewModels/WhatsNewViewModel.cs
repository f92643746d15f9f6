/*
 * Shows the first entry of the app's what's-new data together with the current user's name and
 * picture. The OK command stores that entry's version number in the settings. It then replaces the
 * current page with the shell that fits the app's menu type.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// Shown once after an update: the newest what's-new entry. OK records it as seen and opens
    /// the shell.
    /// </summary>
    public class WhatsNewViewModel : BaseViewModel, IWhatsNewViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ICoreSettings _settings;
        private readonly ICoreApplicationInfo _applicationInfo;
        private readonly WhatsNewDetail _detail;

        public WhatsNewViewModel(INavigationService navigationService, ICoreSettings settings, ICoreApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "WhatsNew";
            IsNavigationBarVisible = false;
            _navigationService = navigationService;
            _settings = settings;
            _applicationInfo = applicationInfo;
            // Null when there are no entries. The display properties then return null, and
            // Features returns an empty list.
            _detail = applicationInfo.WhatsNew.FirstOrDefault();
            OkCommand = new Command(HandleOkCommand);
        }

        /// <summary>
        /// Null when there is no current user.
        /// </summary>
        public ImageSource UserImage => _applicationInfo.CurrentUser?.Image;

        public string UserName => _applicationInfo.CurrentUser?.Name;

        public string WelcomeLabel => Translator.Translate("6852", "Welcome");

        public string WhatsNewLabel => Translator.Translate("42212", "What's new");

        public string WhatsNewVersion => _detail?.DisplayVersion;

        public string WhatsNewText => _detail?.DisplayText;

        public List<WhatsNewFeature> Features => _detail?.Features ?? new List<WhatsNewFeature>();

        public Stream AcceptIcon => SvgIconLoader.GetStream(CoreIcons.OK);

        public string OkButtonLabel => Translator.Translate("9830", "Ok");

        public ICommand OkCommand { get; }

        private void HandleOkCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "OkTapped");
            // Without an entry nothing is stored, but the shell still opens.
            if (_detail != null)
            {
                _settings.LastSeenWhatsNewVersion = _detail.VersionNumber;
            }

            // A tabbed menu gets the tabbed shell; every other menu type gets the plain shell.
            if (_applicationInfo.MenuType == MenuType.Tabbed)
            {
                _navigationService.SetTabbedShellPage();
            }
            else
            {
                _navigationService.SetShellPage();
            }
        }
    }
}
