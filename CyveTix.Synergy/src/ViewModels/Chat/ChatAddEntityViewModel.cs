/*
 * Backs the attach drawer. Entities lists every IChatEntityHandler in the container when the model
 * is built. Tapping one subscribes to its EntityHandled event and lets the handler run its own
 * picking flow with the navigation service. When the handler reports a result, a message with
 * empty text and one attachment is posted to the room named by Parameter.Id. A "refreshchat"
 * message then tells listeners to reload, and the popups close. The photo option instead closes
 * the popups and opens the photo screen with the same parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Synergy.Repositories;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels.Chat
{
    /// <summary>
    /// Drawer of the chat room's attach button: a photo, or one of the entities that the loaded
    /// modules offer (their chat entity handlers). A picked entity is posted to the room as an
    /// attachment and the room reloads.
    /// </summary>
    public class ChatAddEntityViewModel : BasePopupViewModel, IChatAddEntityViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IChatRepository _chatRepository;

        public ChatAddEntityViewModel(INavigationService navigationService, IChatRepository chatRepository)
        {
            _navigationService = navigationService;
            _chatRepository = chatRepository;
            AnalyticsScreenName = "AddEntityToChat";

            // Resolved once per view model, so a handler registered later does not appear until a
            // new drawer is built.
            Entities = IoC.Container.ResolveMany<IChatEntityHandler>().ToList();
            PhotoCommand = new Command(HandlePhotoCommand);
            ItemTappedCommand = new Command<IChatEntityHandler>(HandleItemTapped);
        }

        /// <summary>
        /// Must be set before any option is used; its Id is the room that posted entities go to,
        /// and it is passed unchanged to the photo screen.
        /// </summary>
        public AddEntityNavigationParameter Parameter { get; set; }

        private AddEntityNavigationParameter RoomParameter => Parameter;

        public List<IChatEntityHandler> Entities { get; }

        public string PhotoText => Translator.Translate("40549", "Camera");

        public Stream PhotoIcon => SvgIconLoader.GetStream(CoreIcons.Camera);

        public ICommand PhotoCommand { get; }

        public ICommand ItemTappedCommand { get; }

        private async void HandlePhotoCommand()
        {
            await _navigationService.CloseAllPopups();
            await _navigationService.NavigateTo<IChatAddPhotoViewModel>(RoomParameter);
        }

        private void HandleItemTapped(IChatEntityHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            // Removing before adding keeps a single subscription when the same handler is tapped
            // twice, so one result posts one message.
            handler.EntityHandled -= Entity_EntityHandled;
            handler.EntityHandled += Entity_EntityHandled;
            handler.SelectEntity(_navigationService);
        }

        private async void Entity_EntityHandled(object sender, EntityResult e)
        {
            ((IChatEntityHandler)sender).EntityHandled -= Entity_EntityHandled;
            try
            {
                // The attachment carries the result's type and identifier, with the handler's
                // EntityTitle as its title; the text is empty, so the bubble shows only the
                // record.
                await _chatRepository.PostChatMessage(RoomParameter.Id, string.Empty,
                    new List<ChatAttachment> { new ChatAttachment(e.Type) { Key = e.Identifier, Title = ((IChatEntityHandler)sender).EntityTitle } });

                // Delivered only to subscribers registered for sender type BasePopupViewModel and
                // the "refreshchat" message.
                MessagingCenter.Instance.Send<BasePopupViewModel>(this, "refreshchat");
                await _navigationService.CloseAllPopups();
            }
            catch (CalvetroAuthenticationException ex)
            {
                // Authentication failures go to their own handler and everything else to the
                // general one; in both cases the popups stay open, because closing happens only
                // after a successful post.
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }
    }
}
