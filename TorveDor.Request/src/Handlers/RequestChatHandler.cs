/*
 * Lets the chat attach a request. It supplies the title and icon for the request entity type,
 * opens a request picker popup, and re-raises the picker's result as its own EntityHandled event
 * with itself as sender.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Request.Constants;
using TorveDor.Request.Helpers;
using TorveDor.Request.ViewModels;
using System.IO;

namespace TorveDor.Request.Handlers
{
    public class RequestChatHandler : IChatEntityHandler
    {
        public string EntityTitle { get { return Translator.Translate("16", "Request"); } }

        public ChatAttachmentType Type => ChatAttachmentType.Request;

        public Stream Icon => SvgIconLoader.GetStream(GetType(), RequestIcons.Request);

        public void SelectEntity(INavigationService navigationService)
        {
            ChatAddRequestViewModel vm = IoC.Container.Resolve<IChatAddRequestViewModel>() as ChatAddRequestViewModel;
            // The handler is subscribed before the popup is shown, so it is in place to receive
            // the picker's result.
            vm.EntityHandled += SelectDocumentView_EntityHandled;

            navigationService.ShowPopUp<IChatAddRequestViewModel>(vm, null, true);
        }

        private void SelectDocumentView_EntityHandled(object sender, EntityResult e)
        {
            EntityHandled?.Invoke(this, e);
        }

        public event System.EventHandler<EntityResult> EntityHandled;
    }
}
