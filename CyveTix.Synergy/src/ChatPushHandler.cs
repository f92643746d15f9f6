/*
 * Implements the chat side of push handling, while push parsing, registration and unregistration
 * are left to subclasses. The notification toggle reads and writes the chat settings data source,
 * so IsNotificationsEnabled and EnableNotifications always work on the same stored flag. Banner
 * handling works with the chat card: a banner is hidden while the matching chat room is already
 * open, and tapping it opens that room's card.
 */
using CyveTix.Models;
using DryIoc;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels.Chat;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;

namespace CyveTix.Synergy
{
    public abstract class ChatPushHandler : IPushHandler
    {
        protected readonly IApplicationInfo _applicationInfo;
        protected readonly IChatSettingsDataSource ChatSettingsDataSource;

        public abstract StartupNavigation ProcessPush(object pushData);

        public abstract Task<bool> Registration(object pushIdentifier, string hubPath, string hubSharedAccessKey);

        public abstract void Unregister(string hubPath, string hubSharedAccessKey);

        public ChatPushHandler(IApplicationInfo applicationInfo, IChatSettingsDataSource chatSettingsDataSource)
        {
            _applicationInfo = applicationInfo;
            ChatSettingsDataSource = chatSettingsDataSource;
        }

        public bool IsNotificationsEnabled => ChatSettingsDataSource.ChatNotificationsEnabled;

        public string NotificationsTitle => Translator.Translate("43792", "Chat");

        public Stream Icon => SvgIconLoader.GetStream(typeof(App.Constants.CoreIcons), App.Constants.CoreIcons.Chat);

        public System.Type SettingsViewModelType => null;

        /// <summary>
        /// Push is offered only when the server version is at or above this threshold; reading this
        /// while ServerInfo is null, as ForceLogout in Connection leaves it, throws.
        /// </summary>
        public bool IsPushEnabled => _applicationInfo.ServerInfo.ServerVersion >= 264.00;

        public bool ShowAsToggleInSettings => true;

        public bool IsAdvancedPushEnabled => false;

        public string Name => "Chat";

        public void EnableNotifications(bool enable) => ChatSettingsDataSource.ChatNotificationsEnabled = enable;

        public bool NavigateFromBanner(string type, string linkedId)
        {
            // new Guid throws when linkedId is null or not a valid GUID string; otherwise the
            // method always returns true.
            var chatRoom = new ChatRoom { Id = new Guid(linkedId) };

            App.IoC.Container.Resolve<INavigationService>().NavigateTo<IChatCardViewModel>(chatRoom);

            return true;
        }

        public bool ShouldShowBanner(string id)
        {
            // Returns false when no page view is showing. For example, a push for room A while
            // room B's card is open gives true, and while room A's card is open gives false;
            // Guid.Parse throws on a malformed id.
            var currentView = (Application.Current as CyveTix.App.CalvetroApplication).GetCurrentPageView()?.CurrentView;

            if(currentView != null)
            {
                var chatCardViewModel = currentView.BindingContext as ChatCardViewModel;

                if(chatCardViewModel == null || 
                    !chatCardViewModel.Parameter.Id.Equals(Guid.Parse(id)))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
