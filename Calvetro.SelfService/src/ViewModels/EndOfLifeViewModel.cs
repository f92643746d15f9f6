/*
 * Shows an end-of-life notice screen. After initialization it sets an image, a title, a subtitle
 * and button text, picking Dutch or English wording from the current culture's two-letter language
 * code, and it creates a command that opens a store page. Each bindable property raises a change
 * notification only when its value really changes. The command's handler picks a store address by
 * runtime platform and, on iOS and Android, by whether the device is virtual (a simulator or
 * emulator).
 */
using System;
using System.Globalization;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels;
using CyveTix.DataSources.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.SelfService.ViewModels
{
    public class EndOfLifeViewModel : WhatsNewViewModel, IWhatsNewViewModel
    {
        private string imageSource;
        private string title;
        private string subTitle;
        private string buttonTitle;
        private ICommand openUrl;

        public string ImageSource
        {
            get => imageSource;
            set
            {
                // The comparison is ordinal, so a value that differs only in letter case still
                // counts as a change and notifies bindings. An identical value returns early, so
                // no redundant PropertyChanged event fires.
                if (string.Equals(imageSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                imageSource = value;

                OnPropertyChanged(nameof(ImageSource));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;

                OnPropertyChanged(nameof(Title));
            }
        }

        public string SubTitle
        {
            get => subTitle;
            set
            {
                if (string.Equals(subTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                subTitle = value;

                OnPropertyChanged(nameof(SubTitle));
            }
        }

        public string ButtonTitle
        {
            get => buttonTitle;
            set
            {
                if (string.Equals(buttonTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                buttonTitle = value;

                OnPropertyChanged(nameof(ButtonTitle));
            }
        }

        public EndOfLifeViewModel(INavigationService navigationService, ICoreSettings settings,
            ICoreApplicationInfo applicationInfo) : base(navigationService, settings, applicationInfo)
        {
        }

        /// <summary>
        /// Runs after the base initialization. IsLoading is set to false because nothing is fetched
        /// here. The texts are then assigned through their setters so that bound views refresh.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            IsLoading = false;

            // The command is created here and not in the constructor, so OpenUrl stays null until
            // initialization has run.
            OpenUrl = new Command(HandleOpenUrl);

            // For example, a culture of nl-NL or nl-BE gives "nl" and selects the Dutch texts. Any
            // other language falls back to English, including the invariant culture, which yields
            // "iv".
            var currentLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

            var isNederlands = "nl".Equals(currentLanguage);

            ImageSource = "PhoneSynergy.png";

            Title = isNederlands ? "BELANGRIJK!" : "IMPORTANT!";

            SubTitle = isNederlands ? "We willen je erop wijzen dat dit de laatste update is van de Calvetro Self Service app. Deze app zal binnenkort uit de store verwijderd worden. Maar geen zorgen, je kunt de functionaliteiten nog steeds gebruiken met de Calvetro Synergy app." 
                : "We want to inform you that this is the last update of the Calvetro Self Service app. This app will be discontinued and removed from the store soon. But don't worry, you will still be able to use the functionalities with the Calvetro Synergy app.";

            ButtonTitle = isNederlands ? "Download Synergy App" : "Download Synergy App";
        }

        public ICommand OpenUrl
        {
            get => openUrl;
            set
            {
                // Uses object.Equals, so assigning the same command instance again is ignored,
                // while a new Command wrapping the same handler still notifies.
                if (Equals(openUrl, value))
                {
                    return;
                }

                openUrl = value;

                OnPropertyChanged(nameof(OpenUrl));
            }
        }

        /// <summary>
        /// Matches the RuntimePlatform string exactly. On any platform other than these three,
        /// nothing is opened.
        /// </summary>
        private void HandleOpenUrl()
        {

            if (Device.RuntimePlatform == "iOS")
            {
                // A simulator gets an https store web address, while a physical device gets the
                // itms-apps scheme, which the App Store app handles.
                if (DeviceInfo.DeviceType == DeviceType.Virtual)
                {
                    Launcher.OpenAsync(new Uri("https://apps.apple.com/nl/app/calvetro-synergy/idYOUR_APP_STORE_ID"));
                }
                else
                {
                    Launcher.OpenAsync(new Uri("itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID"));
                }
            }
            else if (Device.RuntimePlatform == "Android")
            {
                // As on iOS, an emulator gets the https Google Play page and a real device gets
                // the market scheme.
                if (DeviceInfo.DeviceType == DeviceType.Virtual)
                {
                    Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME&hl=nl&gl=US"));
                }
                else
                {
                    Launcher.OpenAsync(new Uri("market://details?id=YOUR_PACKAGE_NAME"));
                }
            }
            else if (Device.RuntimePlatform == "UWP")
            {
                // Windows has no virtual-device check and always opens the web store page.
                Launcher.OpenAsync(new Uri("https://www.microsoft.com/nl-nl/p/calvetro-synergy/YOUR_STORE_PRODUCT_ID?activetab=pivot:overviewtab"));
            }
        }

    }
}
