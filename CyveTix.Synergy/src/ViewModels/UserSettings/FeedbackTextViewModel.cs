/*
 * Backs the feedback form. The view writes Message and the optional Email. Send refuses a blank
 * message, then posts the feedback with the user's name, the company guid, the user's social
 * identity and the app's name and version. After a thank-you message it navigates back. Any
 * failure goes to the general exception handler and leaves the form as it was.
 */
using CyveTix.Models;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels.UserSettings
{
    /// <summary>
    /// Settings screen where the user writes feedback; Send posts it with the user's name, the
    /// company and the app version, then goes back.
    /// </summary>
    public class FeedbackTextViewModel : BaseViewModel, IFeedbackTextViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IFeedbackRepository _feedbackRepository;
        private readonly IApplicationInfo _applicationInfo;

        public FeedbackTextViewModel(INavigationService navigationService, IFeedbackRepository feedbackRepository, IApplicationInfo applicationInfo)
        {
            _navigationService = navigationService;
            _feedbackRepository = feedbackRepository;
            _applicationInfo = applicationInfo;
            Titlebar = new TitlebarViewModel(Translator.Translate("43897", "Feedback"));
            SendCommand = new Command(HandleSendCommand);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Nothing has to be fetched for this form, so the loading indicator goes off as soon
            // as it initialises.
            IsLoading = false;
        }

        public TitlebarViewModel Titlebar { get; }

        public string MessagePlaceholder => Translator.TranslateToDo("Type your feedback here");

        public string EmailPlaceholder => Translator.TranslateToDo("E-mail (optional)");

        public string SendButtonText => Translator.TranslateToDo("Send");

        /// <summary>
        /// Plain properties with no change notice; only the view sets them, and Send reads them.
        /// </summary>
        public string Email { get; set; }

        public string Message { get; set; }

        public ICommand SendCommand { get; }

        private async void HandleSendCommand()
        {
            // Whitespace-only text counts as empty; nothing is posted and the screen stays open.
            if (string.IsNullOrWhiteSpace(Message))
            {
                await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.TranslateToDo("Please type your feedback first."));
                return;
            }

            try
            {
                // Missing user or server info is passed on as null for those fields, and Email may
                // be null or empty.
                await _feedbackRepository.PostNewFeedbackMessage(_applicationInfo.UserInfo?.FullName, Email, Message, _applicationInfo.ServerInfo?.CompanyGuid,
                    _applicationInfo.UserInfo?.SocialIdentity, _applicationInfo.AppDisplayName, _applicationInfo.Version);
                await Utilities.ShowMessage(Translator.TranslateToDo("Thank you for your feedback."));
                // Reached only after the post and the thank-you message both complete, so a failed
                // post never navigates back.
                await _navigationService.GoBack();
            }
            catch (System.Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }
    }
}
