/*
 * Backs the star-rating popup. Both buttons close the popup with the same true result. Done then
 * posts RatingViewModel's current rating together with the company guid, the user's social
 * identity and the app's name and version. Skip sends nothing.
 */
using CyveTix.Models;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels.UserSettings
{
    /// <summary>
    /// Popup that asks for a star rating of the app. Done sends the rating with the company and
    /// app; Skip only closes the popup.
    /// </summary>
    public class FeedbackViewModel : BasePopupViewModel, IFeedbackViewModel
    {
        private readonly IFeedbackRepository _feedbackRepository;
        private readonly IApplicationInfo _applicationInfo;

        public FeedbackViewModel(IFeedbackRepository feedbackRepository, IApplicationInfo applicationInfo)
        {
            _feedbackRepository = feedbackRepository;
            _applicationInfo = applicationInfo;
            DoneTappedCommand = new Command(HandleDoneTapped);
            SkipTappedCommand = new Command(HandleSkipTapped);
        }

        /// <summary>
        /// The logo is always shown.
        /// </summary>
        public bool LogoIsVisible => true;

        public string TitleText => Translator.TranslateToDo("How do you like this app?");

        public string DoneButtonText => Translator.Translate("3949", "Continue");

        public string SkipButtonText => Translator.TranslateToDo("Skip");

        public Stream AcceptIcon => SvgIconLoader.GetStream(CoreIcons.OK);

        /// <summary>
        /// The stars the user taps, 1 to 5.
        /// </summary>
        public RatingViewModel RatingViewModel { get; } = new RatingViewModel();

        public ICommand DoneTappedCommand { get; }

        public ICommand SkipTappedCommand { get; }

        private async void HandleDoneTapped()
        {
            // The popup closes first, and the post runs after it is gone, using the rating as it
            // was when Done was tapped.
            Close(true);
            await _feedbackRepository.PostNewFeedbackStars(RatingViewModel.Rating, _applicationInfo.ServerInfo?.CompanyGuid, _applicationInfo.UserInfo?.SocialIdentity,
                _applicationInfo.AppDisplayName, _applicationInfo.Version);
        }

        private void HandleSkipTapped()
        {
            // Closes with the same true result as Done, so the close result alone does not tell
            // the two buttons apart.
            Close(true);
        }
    }
}
