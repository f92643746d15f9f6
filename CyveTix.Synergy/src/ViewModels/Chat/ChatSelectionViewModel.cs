/*
 * Popup that lists the user's chat rooms so one can be picked to receive the attachment held in
 * Parameter. The list loads when the view model is initialized. Tapping a room posts a message
 * with empty text and that single attachment to the room, then opens the room. If posting fails
 * with a general error, the room is not opened and the tap guard is released.
 */
using CyveTix.Models;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels.Chat
{
    public class ChatSelectionViewModel: App.ViewModels.BaseClasses.BasePopupViewModel, IChatSelectionViewModel
    {
        private bool _needsRefresh;
        private bool _itemTapped;

        /// <summary>
        /// The attachment to send, which must be set before a room is tapped; it is wrapped in a
        /// one-item list for PostChatMessage.
        /// </summary>
        private ChatAttachment parameter;
        private readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;
        private readonly IChatRepository _repository;

        private ObservableCollection<ChatListCellModel> chatList;

        public ChatSelectionViewModel(IChatRepository repository, INavigationService navigationService, IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
            _repository = repository;
            _navigationService = navigationService;

            SetTitle(Translator.Translate("8999", "Select"));

            TapCommand = new Command<ChatListCellModel>(HandleTapCommand);
        }

        public ChatAttachment Parameter
        {
            get => parameter;
            set
            {
                if (object.Equals(parameter, value))
                    return;

                parameter = value;
                OnPropertyChanged(FieldNames.Parameter);
            }
        }

        /// <summary>
        /// Translated on every read, with "Chats" as the fallback text.
        /// </summary>
        public string PageTitle => CyveTix.App.Helpers.Translator.Translate("43783", "Chats");


        public ObservableCollection<ChatListCellModel> ChatList
        {
            get => chatList;
            set
            {
                if (object.Equals(ChatList, value))
                    return;

                chatList = value;
                OnPropertyChanged(FieldNames.ChatList);
            }
        }

        #region Lifecyle

        protected override void OnInitialized()
        {
            base.OnInitialized();

            RefreshData();
        }

        protected override void OnViewIsAppearing(object sender, System.EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            if (_needsRefresh)
                RefreshData();
        }
        #endregion

        #region Data

        public ICommand TapCommand { get; }
        private async void HandleTapCommand(ChatListCellModel cell)
        {
            // The _itemTapped flag stops a second tap from posting the attachment twice while the
            // first post or navigation is still awaited.
            if (!_itemTapped && (cell != null))
            {
                _itemTapped = true;
                try
                {
                    var attachments = new List<ChatAttachment>();
                    attachments.Add(Parameter);

                    // The message text is empty; only the attachment is sent.
                    await _repository.PostChatMessage(cell.ChatRoom.Id, string.Empty, attachments);

                    App.Helpers.Analytics.SendEvent(AnalyticsScreenName, "New Chat Added");
                }

                catch (Exceptions.CalvetroAuthenticationException ex)
                {
                    await App.Helpers.Utilities.HandleAuthenticationException(ex);
                }

                catch (System.Exception ex)
                {
                    await App.Helpers.Utilities.HandleException(ex);
                    IsLoading = false;
                    // A general failure clears the loading state and the tap guard, then returns
                    // before navigation, so the user stays on the list and can pick again.
                    _itemTapped = false;
                    return;
                }

                await _navigationService.NavigateTo<IChatCardViewModel>(cell.ChatRoom);

                _itemTapped = false;
            }
        }

        /// <summary>
        /// Starts from an empty list, so a failed fetch still reaches BuildCells and shows an empty
        /// result instead of leaving the page loading.
        /// </summary>
        async void RefreshData()
        {
            IsLoading = true;
            var chats = new List<ChatRoom>();

            try
            {
                chats = await _repository.GetMyChats();
            }

            catch (Exceptions.CalvetroAuthenticationException ex)
            {
                await App.Helpers.Utilities.HandleAuthenticationException(ex);
            }

            catch (System.Exception ex)
            {
                await App.Helpers.Utilities.HandleException(ex);
            }

            IsLoading = false;
            BuildCells(chats);
        }

        private void BuildCells(List<ChatRoom> chats)
        {
            // Replaces the collection instead of clearing it. A new instance never equals the old
            // one, so the setter always raises the change notification.
            ChatList = new ObservableCollection<ChatListCellModel>();

            // A null list adds no rows and CheckNoDataFound receives a count of 0.
            if (chats != null)
            {
                foreach (var item in chats)
                {
                    var cell = new ChatListCellModel(item, _applicationInfo.UserInfo.ResourceId);
                    ChatList.Add(cell);
                }
            }

            CheckNoDataFound(ChatList.Count, false);
        }
        #endregion
    }
}
