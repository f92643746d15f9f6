/*
 * Drives a single chat room screen: it loads the room's messages from the chat repository into an
 * oldest-first list of cell models, prepends older pages on request, and sends new messages. Sent
 * messages appear in the list before the server confirms them. The refresh command, a matching
 * push message and the "refreshchat" popup message all set _isSmartRefresh and call HandleRefresh.
 * HandleRefresh hands off to GetData, which in turn calls BuildCells. In a smart refresh,
 * BuildCells appends only messages newer than the current last cell; otherwise it rebuilds or
 * prepends. Taps on images and attachments in the cells open galleries, files or linked entity
 * screens through the navigation service.
 */
using CyveTix.Models;
using CyveTix.DataSources.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using CyveTix.Synergy.Views.Chat;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels.Chat
{
   public class ChatCardViewModel : BaseViewModel, IChatCardViewModel
   {
      private readonly IChatRepository _socialRepository;
      private readonly IApplicationInfo _applicationInfo;
      private readonly INavigationService _navigationService;
      private readonly ISettingsDataSource _settingsDataSource;
      /// <summary>
      /// Reset to 0 by GetData and incremented by each next-page request; in this class it is only
      /// read for the analytics event value.
      /// </summary>
      private int _pageNumber;
      private bool _isGroup;
      private bool _inputMessageFocused;

      /// <summary>
      /// Chooses between merging new messages into the existing list and clearing and rebuilding
      /// it. GetData also reads it to decide whether to retry once.
      /// </summary>
      private bool _isSmartRefresh;

      private TitlebarViewModel titlebar;
      private ChatRoom parameter;
      private ObservableRangeCollection<ChatCellModel> chatList;
      private ICommand submitCommand;
      private string inputMessage;
      private ICommand refreshCommand;
      private bool isEndOfList;
      private bool isRetrievingNextPage;
      private bool isRefreshing;
      private bool isWatermarkVisible;
      
      public ChatCardViewModel(IChatRepository socialRepository, IApplicationInfo applicationInfo, INavigationService navigationService, ISettingsDataSource settingsDataSource)
      {
         AnalyticsScreenName = "ChatCard";
         
         // Commands
         this.SubmitCommand = new Command(this.HandleSubmit);
         // The commands are created before the title bar below so that the refresh button is bound
         // to a non-null RefreshCommand.
         this.NextPageCommand = new Command(this.HandleNextPageCommand);
         this.RefreshCommand = new Command(() => {
            _isSmartRefresh = true;
            this.HandleRefresh();
         });
         this.EntityCommand = new Command(this.HandleEntityCommand);

         // Other 
         this._socialRepository = socialRepository;
         this._applicationInfo = applicationInfo;
         _navigationService = navigationService;
         _settingsDataSource = settingsDataSource;
         
         this.ChatList = new ObservableRangeCollection<ChatCellModel>();
         this.Titlebar = new TitlebarViewModel("", true);

         this.Titlebar?.AddRightButton(SvgIconLoader.GetStream(CoreIcons.Refresh), Translator.Translate("8746", "Refresh"), this.RefreshCommand);

         MessagingCenter.Instance.Subscribe<BasePopupViewModel>(this, "refreshchat", this.refreshChat);

         // Pushes for other rooms are ignored; only a push whose room Id equals the open room
         // marks its notifications read and merges new messages.
         MessagingCenter.Instance.Subscribe<object, ChatRoom>(this, "pushreceived", (handler, room) => {
            if( room.Id.Equals(Parameter?.Id) ) {
               _isSmartRefresh = true;
               this.MarkAsRead();
               this.HandleRefresh();
            }
         });
      }

      protected override void OnViewIsAppearing(object sender, EventArgs e)
      {
         base.OnViewIsAppearing(sender, e);
      }

      protected override async void OnInitialized()
      {
         base.OnInitialized();

         // A room passed in without members is fetched again in full so that SetTitle can choose
         // between the one-member and group titles; Members must be non-null here.
         if (this.Parameter != null && !this.Parameter.Members.Any()) {
            try {
               this.Parameter = await this._socialRepository.GetChatRoom(this.Parameter.Id);
            }
            catch (CalvetroAuthenticationException ex)      {
               await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex) {
               await Utilities.HandleException(ex);
            }
         }

         this.IsLoading = true;
         this.SetTitle();
         this.IsWatermarkVisible = true;
         await this.GetData(false);
         await this.MarkAsRead();

         // The 100 ms delay gives the view time to render the loaded list before the reply box
         // takes focus.
         var view = _page.CurrentView as ChatCardView;
         await Task.Delay(100);
          view?.GiveFocusToReply();
      }

      public override void OnViewDestroyed()
      {
         // These unsubscribe the same two messages subscribed in the constructor, so a destroyed
         // screen no longer refreshes on pushes or popups.
         MessagingCenter.Unsubscribe<BasePopupViewModel>(this, "refreshchat");
         MessagingCenter.Unsubscribe<object, ChatRoom>(this, "pushreceived");
         base.OnViewDestroyed();
      }
      public TitlebarViewModel Titlebar {
         get {
            return this.titlebar;
         }
         set {
            if (object.Equals(this.titlebar, value)) {
               return;
            }
            this.titlebar = value;
            this.RaisePropertyChanged("Titlebar");
         }
      }
      public ChatRoom Parameter {
         get {
            return this.parameter;
         }
         set {
            if (object.Equals(this.parameter, value)) {
               return;
            }
            this.parameter = value;
            this.RaisePropertyChanged(nameof(this.Parameter));
         }
      }

      public ObservableRangeCollection<ChatCellModel> ChatList {
         get {
            return this.chatList;
         }
         set {
            if (object.Equals(this.ChatList, value)) {
               return;
            }
            this.chatList = value;
            this.RaisePropertyChanged("ChatList");
         }
      }

      public System.IO.Stream SendIcon => SvgIconLoader.GetStream(CoreIcons.Paperplane);

      public System.IO.Stream SubmitIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);

      public System.IO.Stream LinkIcon => SvgIconLoader.GetStream(CoreIcons.PaperClip);

      public ICommand SubmitCommand {
         get {
            return this.submitCommand;
         }
         set {
            if (object.Equals(this.submitCommand, value)) {
               return;
            }
            this.submitCommand = value;
            this.RaisePropertyChanged("SubmitCommand");
         }
      }

      public string InputMessage {
         get {
            return this.inputMessage;
         }
         set {
            if (string.Equals(this.inputMessage, value, StringComparison.Ordinal)) {
               return;
            }
            this.inputMessage = value;
            this.RaisePropertyChanged("InputMessage");
         }
      }
      public ICommand RefreshCommand {
         get {
            return this.refreshCommand;
         }
         set {
            if (object.Equals(this.refreshCommand, value)) {
               return;
            }
            this.refreshCommand = value;
            this.RaisePropertyChanged("RefreshCommand");
         }
      }

      public ICommand NextPageCommand { get; }

      public bool IsEndOfList {
         get {
            return this.isEndOfList;
         }
         set {
            if (this.isEndOfList == value) {
               return;
            }
            this.isEndOfList = value;
            this.RaisePropertyChanged("IsEndOfList");
         }
      }

      public bool IsRetrievingNextPage {
         get {
            return this.isRetrievingNextPage;
         }
         set {
            if (this.isRetrievingNextPage == value) {
               return;
            }
            this.isRetrievingNextPage = value;
            this.RaisePropertyChanged("IsRetrievingNextPage");
         }
      }

      public bool IsRefreshing {
         get {
            return this.isRefreshing;
         }
         set {
            if (this.isRefreshing == value) {
               return;
            }
            this.isRefreshing = value;
            this.RaisePropertyChanged("IsRefreshing");
         }
      }

      public bool IsWatermarkVisible {
         get {
            return this.isWatermarkVisible;
         }
         set {
            if (this.isWatermarkVisible == value) {
               return;
            }
            this.isWatermarkVisible = value;
            this.RaisePropertyChanged("IsWatermarkVisible");
         }
      }

      public string WatermarkText => string.Empty;

      public bool InputMessageFocused {
         get {
            return this._inputMessageFocused;
         }
         set {
            if (this._inputMessageFocused == value) {
               return;
            }

            this._inputMessageFocused = value;

            this.RaisePropertyChanged(nameof(InputMessageFocused));

            // The watermark shows only while the input is unfocused and blank; gaining focus hides
            // it and scrolls to the newest message.
            this.IsWatermarkVisible = !this._inputMessageFocused && string.IsNullOrWhiteSpace(this.InputMessage);
            
            if( value )
               ScrollToEnd();
         }
      }

      private void BuildCells(List<ChatMessage> list, bool isSmart = false, bool shouldScroll = false, ChatCellModel scrollitem=null)
      {
         // The smart branch needs an existing last cell to compare dates against; with an empty
         // list even a smart call falls through to the full build. Note that lastmessage is
         // captured once and is not advanced inside the loop, so every incoming item is compared
         // to the cell that was last before the merge.
         var lastmessage = ChatList.LastOrDefault();
         if( lastmessage != null && isSmart ) {
            foreach( var item in list.OrderBy(c => c.CreatedDate) ) {
               // Only strictly newer messages are merged. For example, with a last cell at 10:00
               // and incoming 9:59, 10:00 and 10:01, only 10:01 is considered.
               if( item.CreatedDate.CompareTo(lastmessage.ChatMessage.CreatedDate) > 0 ) {
                  var added = false;
                  // A cell with a null Id is the optimistic one added by HandleSubmit; the first
                  // newer server message with the same text supplies its Id instead of adding a
                  // duplicate cell.
                  if( lastmessage.Id == null && item.Text.Equals(lastmessage.ChatMessage.Text) ) {
                     // we found our own lastmessage without an id.
                     lastmessage.Id = item.Id;
                     added = true;
                  }
                  if( !added )
                     if( !ChatList.Any(c => c.Id != null && c.Id.Equals(item.Id)) ) { //make sure its not already there
                        var cellmodel = new ChatCellModel(item, this._applicationInfo);
                        cellmodel.ImageTapped += this.OnImageTapped;
                        cellmodel.AttachmentTapped += this.OnAttachmentTapped;
                        cellmodel.ShowMoreImagesTapped += this.OnShowMoreImagesTapped;
                        this.ChatList.Add(cellmodel);
                     }
               }
            }
         } else {
            int i = 0;
            // Items are walked newest first and each is inserted at index 0, so the result reads
            // oldest to newest above any existing cells. For example, dates 1, 2, 3 are inserted
            // as 3, 2, 1, giving [1, 2, 3, ...]. Prepending this way is how a next page of older
            // messages lands on top.
            foreach( var item in list.OrderByDescending(c => c.CreatedDate) ) {
               var cellmodel = new ChatCellModel(item, this._applicationInfo);
               cellmodel.ImageTapped += this.OnImageTapped;
               cellmodel.AttachmentTapped += this.OnAttachmentTapped;
               cellmodel.ShowMoreImagesTapped += this.OnShowMoreImagesTapped;
               this.ChatList.Insert(0, cellmodel);
               // When scrolling is requested, every insert from the fourth item onward schedules
               // another scroll to the end.
               if (i > 2 && shouldScroll)
                  ScrollToEnd();
               i++;
            }
            // After a page is prepended, scrolling to the cell that was first before keeps the
            // reader's place instead of jumping to the top.
            if (scrollitem!=null)
               ScrollToItem(scrollitem);
         }
      }

      private async void refreshChat(BasePopupViewModel obj)
      {
         this._isSmartRefresh = true;
         // Short wait before refreshing after a popup signals a change.
         await Task.Delay(100);
         this.HandleRefresh();
      }

      private async Task MarkAsRead()
      {
         // Notification links are compared case-insensitively with the room Id's string form. Each
         // match is marked read and saved, and sends its own "updatechat" message. Parameter must
         // be set before this is called.
         foreach( var item in await NotificationService.GetSavedNotifications() ) {
            if( item.LinkedId.ToLowerInvariant()
                        .Equals(this.Parameter.Id.ToString().ToLowerInvariant()) ) {
               item.IsRead = true;
               NotificationService.UpdateNotification(item);
               MessagingCenter.Send(this.Parameter, "updatechat");
            }
         }
      }

      private void ScrollToItem(ChatCellModel item)
      {
         // List scrolling is queued on the main thread; it does nothing if the current view is not
         // a ChatCardView or there is no item.
         Device.BeginInvokeOnMainThread(() => {
            var view = this._page.CurrentView as ChatCardView;
            if( view != null && item != null )
               view.GetListView().ScrollTo(item, ScrollToPosition.Start, false);
         });
      }

      private async void ScrollToEnd()
      {
         Device.BeginInvokeOnMainThread(() => {
            // The last item is read when the queued action runs, not when it is scheduled, so
            // cells added in between are included.
            var lastMessage = ChatList?.LastOrDefault();
            var view = this._page.CurrentView as ChatCardView;
            if( view != null && lastMessage != null)
               view.GetListView().ScrollTo(lastMessage, ScrollToPosition.End, false);
         });
      }

      private void HandleRefresh()
      {  
         // A non-smart refresh clears the list and shows the loading state before reloading; a
         // smart refresh keeps the current cells and merges into them. GetData is started without
         // being awaited.
         Device.BeginInvokeOnMainThread(() => {
            if( !_isSmartRefresh ) {
               this.IsLoading = true;
               ChatList.Clear();
            } else
               this.IsLoading = false;
            this.IsEndOfList = false;
            this.IsRetrievingNextPage = false;
            this.GetData(true, _isSmartRefresh);
         });
      }

      private void SetTitle()
      {
         if( this.Parameter != null ) {
            // A single member gives a title with that member's name; more than one marks the room
            // as a group and uses the room title. With no members the title stays as the empty one
            // set in the constructor.
            if( this.Parameter.Members.Count == 1 ) {
               var member = this.Parameter.Members.First();
               this.Titlebar?.SetTitle(Translator.Translate("43784", "Chat With {0}").Replace("{0}", member.Name));
            } else if ( this.Parameter.Members.Count > 1 ){
               this._isGroup = true;
               this.Titlebar?.SetTitle(Translator.Translate("43784", "Chat With {0}").Replace("{0}", this.Parameter.Title));
            }
         }
      }

      protected async Task GetData(bool isRefreshing, bool isSmart = false, bool retried = false)
      {
         try {
            this._pageNumber = 0;
            this.IsRefreshing = false;
            // The last cell before the fetch is kept by reference so the code below can tell
            // whether the merge added anything.
            var lastmessage = ChatList.LastOrDefault();

            var chats = await this._socialRepository.GetMessagesForChat(this.Parameter.Id); 

            if( chats != null && chats.Any() ) {
               // A full refresh replaces the list; a smart one leaves it for BuildCells to merge
               // into.
               if( isRefreshing && !isSmart )
                  this.ChatList.Clear();

               this.BuildCells(chats, isSmart, true);
               
            } else {
               this.IsEndOfList = true;
            }
            
            // This check reads the _isSmartRefresh field rather than the isSmart argument. If a
            // smart refresh added nothing, one more attempt follows after 100 ms; passing retried
            // = true stops a further retry. That call is not awaited, so this method goes on to
            // reset its flags and scroll meanwhile.
            if( _isSmartRefresh && !retried ) {
               if( ChatList.LastOrDefault() == lastmessage ) {
                  await Task.Delay(100);
                  GetData(true, true, true);
               }
            }
         }
         catch (CalvetroAuthenticationException authenticationException)      {
            await Utilities.HandleAuthenticationException(authenticationException);
         }
         catch (Exception ex) {
            Analytics.SendEvent(AnalyticsScreenName, "retrieveFeedWithFailure");
            await Utilities.HandleException(ex);
         }

         this.IsRefreshing = false;
         this.IsRetrievingNextPage = false;
         await Task.Delay(100);
         this.IsLoading = false;

         // iOS gets an extra 200 ms before the scroll so the list has laid out the new cells.
         if(Device.RuntimePlatform=="iOS") {// ios lags behind
            await Task.Delay(200);
         }
         this.ScrollToEnd();
      }

      public ICommand EntityCommand { get; }

      public void HandleEntityCommand()
      {
         AddEntityNavigationParameter parameter = new AddEntityNavigationParameter()
         {
            Id = this.Parameter.Id,
            ReturnToViewModel = this
         };

         this._navigationService.ShowDrawer<IChatAddEntityViewModel>(parameter);
      }

      private async void HandleNextPageCommand()
      {
         if (this.IsEndOfList == false)
         {
            // This replaces the screen name for every later analytics event sent by this instance,
            // including attachment taps.
            this.AnalyticsScreenName = "HandleNextPage";
            this.IsRetrievingNextPage = true;
            this._pageNumber++;

            Analytics.SendEvent(AnalyticsScreenName, "GetNextPage", $"{this._pageNumber}");

            try
            {
               // The second argument asks the repository for the next set of messages rather than
               // the initial load. The results are prepended by BuildCells, and an empty result
               // marks the end of the list.
               List<ChatMessage> chats = await this._socialRepository.GetMessagesForChat(this.Parameter.Id, true);

               if (chats != null && chats.Any())
               {
                  BuildCells(chats, false, false, ChatList.FirstOrDefault());
               }
               else
                  IsEndOfList = true;
            }
            catch (CalvetroAuthenticationException authenticationException)      {
               await Utilities.HandleAuthenticationException(authenticationException);
            }
            catch (Exception ex) {
               await Utilities.HandleException(ex);
            }
         }
         // The busy flags are cleared on every path, including when the list had already ended or
         // the request failed.
         this.IsRetrievingNextPage = false;
         this.IsLoading = false;
         this.IsRefreshing = false;
      }

      private void OnShowMoreImagesTapped(List<string> images)
      {
         // The gallery view model is resolved from the container and shown as a flyout with the
         // tapped set of image URLs.
         var flyout = IoC.Container.Resolve<IImageGalleryViewModel>() as ImageGalleryViewModel;

         this._navigationService.ShowFlyout<IImageGalleryViewModel>(flyout, images);
      }

      private async void OnAttachmentTapped(ChatAttachment attachment)
      {
         Analytics.SendEvent(AnalyticsScreenName, "ChatAttachmentTapped");
         if (attachment != null) {
            switch (attachment.Type) {
               case ChatAttachmentType.Attachment:

                  try {
                     // File attachments are fetched from the repository under the docs path built
                     // from the attachment's ImageUrl, then opened locally with the attachment
                     // title.
                     var url = $"/docs/{attachment.ImageUrl}";
                     var path = await this._socialRepository.GetFile(url);
                     FileHelper.LaunchFile(path, attachment.Title);
                  }
                  catch (CalvetroAuthenticationException authenticationException)      {
                     await Utilities.HandleAuthenticationException(authenticationException);
                  }
                  catch (Exception ex) {
                     await Utilities.HandleException(ex);
                  }
                  break;

               case ChatAttachmentType.Account:
                  // Account and Document keys must parse as non-empty Guids, Request keys only
                  // need to parse as a Guid, Person and Opportunity keys must parse as ints, and
                  // Project and Item keys must be non-blank strings. Keys that fail these checks
                  // are ignored.
                  if (Guid.TryParse(attachment.Key, out var accountId) && !accountId.Equals(Guid.Empty))
                     await this._navigationService.NavigateToEntity("Account", accountId);
                  break;

               case ChatAttachmentType.Document:
                  if (Guid.TryParse(attachment.Key, out var documentId) && !documentId.Equals(Guid.Empty))
                     await this._navigationService.NavigateToEntity("Document", documentId);
                  break;

               case ChatAttachmentType.Project:
                  if (!string.IsNullOrWhiteSpace(attachment.Key))
                     await this._navigationService.NavigateToEntity("Project", attachment.Key);
                  break;

               case ChatAttachmentType.Person:
                  // Person attachments open the "Resource" entity screen.
                  if (int.TryParse(attachment.Key, out var resourceId))
                     await this._navigationService.NavigateToEntity("Resource", resourceId);
                  break;

               case ChatAttachmentType.Opportunity:
                  if (int.TryParse(attachment.Key, out var oppId))
                     await this._navigationService.NavigateToEntity("Opportunity", oppId);
                  break;

               case ChatAttachmentType.Request:
                  if (Guid.TryParse(attachment.Key, out var requestId))
                     await this._navigationService.NavigateToEntity("Request", requestId);
                  break;

               case ChatAttachmentType.Item:
                  if (!string.IsNullOrWhiteSpace(attachment.Key))
                     await this._navigationService.NavigateToEntity("Item", attachment.Key);
                  break;

               default:
                  // An attachment type not listed above throws instead of being ignored.
                  throw new ArgumentOutOfRangeException();
            }
         }
      }

      private void OnImageTapped(ImageLargeViewParameter e)
      {
         Analytics.SendEvent(AnalyticsScreenName, "AttachmentTapped", "");
         this._navigationService.ShowTransparentFlyout<IImageLargeViewModel>(e);
      }

      private async void HandleSubmit()
      {
         // Null, empty and whitespace-only input is not sent.
         if(string.IsNullOrEmpty(InputMessage) || InputMessage.Trim().Length == 0)
            return;

         // The message is shown at once with a null Id, the local time and the current user as
         // creator. A later smart refresh matches it by text and gives it the server Id.
         var cell = new ChatCellModel(new ChatMessage() {
            Id = null,
            Text = this.InputMessage,
            Images = new List<string>(),
            CreatedDate = DateTime.Now,
            CreatorId = this._applicationInfo.UserInfo.ResourceId,
            Attachments = new List<ChatAttachment>()
         }, _applicationInfo);
         this.ChatList.Add(cell);
         
         try
         {
            this.ScrollToEnd();
            // The untrimmed input text is posted to the server.
            await this._socialRepository.PostChatMessage(this.Parameter.Id, this.InputMessage);
            Analytics.SendEvent(AnalyticsScreenName, "New Chat Added");
         }
         catch (Exception ex) {
            // If posting fails, the optimistic cell is removed so the list shows only messages the
            // server accepted.
            this.ChatList.Remove(cell);
            await Utilities.HandleException(ex);
         }

         // These run whether or not posting succeeded, so the input is cleared even after a
         // failure.
         this.IsEndOfList = true;
         this.InputMessage = string.Empty;
      }

   }
}
