/*
 * Lets a chat attach a document. It supplies a translated title, the Document attachment type and
 * an SVG icon stream. On SelectEntity it resolves the add-document view model from the container,
 * subscribes to that view model's EntityHandled and shows it as a pop-up. When the view model
 * reports a result, the handler raises its own EntityHandled with the same result and itself as
 * sender, so chat code listens only to the handler.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;
using CyveTix.Synergy.DataModels;
using TorveDor.Document.ViewModels;
using System;
using TorveDor.Document.Constants;
using System.IO;

namespace TorveDor.Document.Handlers
{
    public class DocumentChatHandler : IChatEntityHandler
    {
        public string EntityTitle
        {
            get { return Translator.Translate("7226", "Document"); }
        }

        public ChatAttachmentType Type
        {
            get { return ChatAttachmentType.Document; }
        }

        public Stream Icon
        {
            get
            {
                return SvgIconLoader.GetStream(GetType(), DocumentIcons.Document);
            }
        }

        public event EventHandler<EntityResult> EntityHandled;

        public void SelectEntity(INavigationService navigationService)
        {

            var viewModel = IoC.Container.Resolve<IChatAddDocumentViewModel>() as ChatAddDocumentViewModel;
            viewModel.EntityHandled += SelectDocumentView_EntityHandled;

            navigationService.ShowPopUp<IChatAddDocumentViewModel>(viewModel);

        }

        private void SelectDocumentView_EntityHandled(object sender, EntityResult e)
        {
            EntityHandled?.Invoke(this, e);
        }
    }
}
