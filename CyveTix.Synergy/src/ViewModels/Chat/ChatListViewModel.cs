/*
 * Shows the current user's chat rooms and keeps their unread flags in step with messages from
 * MessagingCenter. The list loads once when the view model is initialized. It reloads on a
 * pull-to-refresh and whenever the page shows again after being hidden; a pending repository
 * request is cancelled when the page hides or loading is cancelled. Tapping a row opens that room.
 * The new-chat button lets a person handler pick someone, then creates a room with them and opens
 * it. Both MessagingCenter subscriptions are made in the constructor and must be released through
 * OnViewDestroyed.
 */
using CyveTix.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels.Chat
{
    public class ChatListViewModel: App.ViewModels.BaseClasses.BaseViewModel, IChatListViewModel
    {
        /// <summary>
        /// Set when the page disappears and read on the next appearance to reload the list.
        /// </summary>
        private bool _needsRefresh;
        private readonly IChatRepository _repository;
        private readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;

        public ChatListViewModel(IChatRepository repository, INavigationService navigationService, IApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "ChatList";

            _applicationInfo = applicationInfo;
            _repository = repository;
            _navigationService = navigationService;

            ChatList = new ObservableCollection<ChatListCellModel>();

            Titlebar = new TitlebarViewModel(Translator.Translate("43783", "Chats"), true, true);

            TapCommand = new Command<ChatListCellModel>(HandleTapCommand);

            NewChatButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true, false)
            {
                Command = new Command(HandleNewChatCommand)
            };

            // A room sent as "updatechat" clears the unread flag on the matching row, matched by
            // room Id; rooms not in the list are ignored.
            MessagingCenter.Subscribe<ChatRoom>(this, "updatechat", async room =>
            {
                var chat = ChatList.FirstOrDefault(c => c.ChatRoom.Id.Equals(room.Id));

                if (chat != null)
                {
                    chat.IsUnread = false;
                }
            });

            // A "pushreceived" message from any sender marks the matching row unread; if that room
            // is not loaded yet, nothing changes.
            MessagingCenter.Instance.Subscribe<object, ChatRoom>(this, "pushreceived", (handler, room) =>
            {
                var chat = ChatList.FirstOrDefault(c => c.ChatRoom.Id.Equals(room.Id));

                if (chat != null)
                {
                    chat.IsUnread = true;
                }
            });

        }

        public override void OnViewDestroyed()
        {
            // Both subscriptions are keyed to this instance, so they must be removed here or
            // messages keep reaching this view model after its page is gone.
            MessagingCenter.Unsubscribe<ChatRoom>(this, "updatechat");
            MessagingCenter.Unsubscribe<object, ChatRoom>(this, "pushreceived");
            base.OnViewDestroyed();
        }
        private void HandleNewChatCommand(object obj)
        {
            // Uses the first registered chat entity handler whose type is Person; with none
            // registered, the button does nothing.
            var entityHandler = IoC.Container.ResolveMany<IChatEntityHandler>().FirstOrDefault(h => h.Type == ChatAttachmentType.Person);

            if (entityHandler != null)
            {
                entityHandler.SelectEntity(_navigationService);
                entityHandler.EntityHandled += Employee_EntityHandled;
            }
        }

        private async void Employee_EntityHandled(object sender, EntityResult e)
        {
            // An identifier that does not parse leaves personId at 0, and that 0 is passed on to
            // CreateChatWithPerson. For example, "abc" gives 0.
            int.TryParse(e.Identifier, out int personId);

            try
            {
                var newRoom = await _repository.CreateChatWithPerson(personId);
                if (newRoom != null)
                {
                    // RefreshData is async void and is not awaited, so navigation to the new room
                    // starts while the list reloads in the background.
                    RefreshData(false);

                    await _navigationService.NavigateTo<IChatCardViewModel>(newRoom);
                }
            }

            catch (Exceptions.CalvetroAuthenticationException ex)
            {
                await App.Helpers.Utilities.HandleAuthenticationException(ex);
                return;
            }

            catch (System.Exception ex)
            {
                await App.Helpers.Utilities.HandleException(ex);
            }
        }

        #region Lifecyle Methods
        protected override void OnInitialized()
        {
            base.OnInitialized();

            RefreshData(false);
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            // The first appearance needs no check here, because OnInitialized has already started
            // the first load.
            if (_needsRefresh)
                RefreshData(true);
        }

        /// <summary>
        /// Cancels any pending repository request when the page goes off screen; the list reloads
        /// when it shows again, as a room opened from here may have new messages.
        /// </summary>
        protected override void OnViewIsDisappearing(object sender, System.EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Stops any in-flight repository request so it does not fill the list while the page
            // is hidden, and marks the list for reload on return.
            _repository.Cancel();
            _needsRefresh = true;
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            _repository.Cancel();
        }
        #endregion

        #region Host View
        RoundButtonViewModel newChatButton;
        public RoundButtonViewModel NewChatButton
        {
            get => newChatButton;
            set
            {
                if (object.Equals(newChatButton, value))
                    return;

                newChatButton = value;
                OnPropertyChanged(FieldNames.NewChatButton);
            }
        }

        TitlebarViewModel titlebar;
        public TitlebarViewModel Titlebar
        {
            get => titlebar;
            set
            {
                if (object.Equals(titlebar, value))
                    return;

                titlebar = value;
                OnPropertyChanged(FieldNames.Titlebar);
            }
        }

        #endregion

        #region Data
        ObservableCollection<ChatListCellModel> chatList;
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

        bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value)
                    return;

                isRefreshing = value;
                OnPropertyChanged(FieldNames.IsRefreshing);
            }
        }
        /// <summary>
        /// A new Command is created on every read of this property; each one calls the same
        /// handler.
        /// </summary>
        public ICommand RefreshCommand { get => new Command(HandleRefreshCommand); }
        private void HandleRefreshCommand()
        {
            RefreshData(true);
        }

        public ICommand TapCommand { get; }
        bool _itemTapped;
        private async void HandleTapCommand(ChatListCellModel cell)
        {
            // The _itemTapped flag blocks further taps while navigation is awaited, so a quick
            // double tap opens the room only once.
            if (!_itemTapped && (cell != null))
            {
                App.Helpers.Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
                _itemTapped = true;
                await _navigationService.NavigateTo<IChatCardViewModel>(cell.ChatRoom);
                _itemTapped = false;
            }
        }

        /// <summary>
        /// The refreshing argument picks the indicator: true sets IsRefreshing for pull-to-refresh,
        /// false sets IsLoading for a full load. Both flags are cleared at the end on success and
        /// on failure.
        /// </summary>
        async void RefreshData(bool refreshing)
        {
            if (refreshing)
            {
                IsRefreshing = true;
            }

            else
            {
                IsLoading = true;
            }

            try
            {
                // The list is cleared before the fetch, so if GetMyChats throws, the page stays
                // empty rather than showing stale rows.
                ChatList.Clear();

                var chats = await _repository.GetMyChats();
                foreach (var item in chats)
                {
                    // Each cell gets the current user's ResourceId alongside its room.
                    ChatList.Add(new ChatListCellModel(item, _applicationInfo.UserInfo.ResourceId));
                }

                // Passes the chat count and an empty-list message made of two translated sentences
                // joined by a space.
                CheckNoDataFound(chats.Count, $"{Translator.Translate("43788", "You do not have any chats yet.")} {Translator.Translate("43789", "You can start a new chat here or from an employee, document or request.")}", false);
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
            IsRefreshing = false;
        }

        #endregion
    }
}
