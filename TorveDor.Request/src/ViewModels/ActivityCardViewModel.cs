/*
 * Drives a request card screen. The constructor sets the analytics screen name, builds the refresh
 * and chat commands and puts a chat button in the title bar. When initialized, the card shows a
 * message that multi-line request types are unsupported and, in view mode, adds the edit button.
 * It puts the request description ahead of the other properties. Refresh reloads the request by id
 * and redraws, and the chat command opens a chat-selection flyout with the request attached.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;
using CyveTix.Exceptions;
using CyveTix.Synergy.ViewModels.Chat;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace TorveDor.Request.ViewModels
{
    public class ActivityCardViewModel : BaseRequestViewModel, IActivityCardViewModel
    {
        public ActivityCardViewModel(
            INavigationService navigationService,
            Repositories.IRequestRepository requestRepository,
            CyveTix.App.Interfaces.IMediaHandler mediaHandler
            )
            : base(navigationService, requestRepository, mediaHandler)
        {
            AnalyticsScreenName = "RequestCard";
            // The null-conditional call skips this step when no process flow is set, so only the
            // local screen name is stored.
            ProcessFlow?.SetAnalyticsScreenName(AnalyticsScreenName);
            RefreshCommand = new Xamarin.Forms.Command(HandleRefreshCommand);
            ChatCommand = new Xamarin.Forms.Command(HandleChatCommand);
            // ChatCommand is assigned on the line above, so the button receives a non-null Command
            // here.
            ChatButton = new CyveTix.App.Controls.ViewModels.IconLabelButtonViewModel(SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.AddChat), Translator.TranslateToDo("Chat"), false, false) { Command = ChatCommand };
            Titlebar?.AddRightButton(ChatButton);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (CurrentRequest.UseMultiLine)
            {
                // Only shows a message; initialization carries on afterwards, including the edit
                // button below.
                Utilities.ShowMessage(Translator.Translate("41946", "Request types with 'Lines' functionality are not supported yet in the App."));
            }

            if (Mode == CardMode.View)
            {
                Titlebar?.AddRightButton(EditButton);
            }
        }

        public bool IsChatAvailable
            => CurrentRequest.AllowChat;

        CyveTix.App.Controls.ViewModels.IconLabelButtonViewModel _chatButton;
        public CyveTix.App.Controls.ViewModels.IconLabelButtonViewModel ChatButton
        {
            get
            {
                return _chatButton;
            }
            set
            {
                if (Equals(_chatButton, value))
                {
                    return;
                }
                _chatButton = value;
                OnPropertyChanged();
            }
        }

        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            // Mutates the list it receives by inserting the description at index 0, so a base list
            // [A, B] comes back as [Description, A, B] in the same instance.
            properties.Insert(0, CurrentRequest.Description);
            return properties;
        }



        protected override void OnRedrawScreen()
        {
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Besides the base cancellation, this also tells the repository to cancel.
            _requestRepository.Cancel();
        }

        public ICommand ChatCommand { get; private set; }
        private void HandleChatCommand()
        {
            var chatAttachment = new ChatAttachment(ChatAttachmentType.Request);
            // The request id, converted to a string, becomes the attachment key that ties the chat
            // to this request.
            chatAttachment.Key = CurrentRequest.RequestId.ToString();
            _navigationService.ShowFlyout<IChatSelectionViewModel>(chatAttachment);
        }


        public ICommand RefreshCommand { get; private set; }

        bool _isRefreshing;
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                if (_isRefreshing == value) { return; }
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is async void because it runs from a command. Both catch blocks hand errors to the
        /// shared handlers, so after a handled failure the previous CurrentRequest stays and both
        /// flags are still cleared.
        /// </summary>
        async void HandleRefreshCommand()
        {
            IsLoading = true;
            try
            {
                CurrentRequest = await _requestRepository.GetRequest(CurrentRequest.RequestId);
                RedrawScreen();
            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex, null);
            }

            IsLoading = false;
            IsRefreshing = false;
        }
    }
}
