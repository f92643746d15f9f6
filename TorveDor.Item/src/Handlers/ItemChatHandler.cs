/*
 * Lets chat attach an item: SelectEntity opens the add-item popup, and when that view model raises
 * EntityHandled the handler re-raises the result as its own event, with itself as sender. It also
 * supplies the title, attachment type and icon for items.
 */
using System;
using System.IO;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;
using TorveDor.Item.Constants;
using TorveDor.Item.ViewModels;

namespace TorveDor.Item.Handlers
{
    public class ItemChatHandler : IChatEntityHandler
    {
        public string EntityTitle => Translator.Translate("9889", "Item");
        public ChatAttachmentType Type => ChatAttachmentType.Item;
        public Stream Icon => SvgIconLoader.GetStream(GetType(), ItemIcons.Item);
        public event EventHandler<EntityResult> EntityHandled;

        public void SelectEntity(INavigationService navigationService)
        {
            // The as cast needs the container to map the interface to ChatAddItemViewModel;
            // otherwise selectItemVM is null.
            var selectItemVM = IoC.Container.Resolve<IChatAddItemViewModel>() as ChatAddItemViewModel;
            selectItemVM.EntityHandled += SelectItemView_EntityHandled;
            navigationService.ShowPopUp<IChatAddItemViewModel>(selectItemVM, null, true);
        }

        private void SelectItemView_EntityHandled(object sender, EntityResult e)
        {
            EntityHandled?.Invoke(this, e);
        }
    }
}
