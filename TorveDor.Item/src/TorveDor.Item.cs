/*
 * Registers the item module's repository, view models with their views and a chat entity handler
 * with the dependency registrator, and declares the entity type for items. Register maps each
 * interface to its concrete type so the container can later resolve them.
 */
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DryIoc;
using Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Synergy;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels;
using TorveDor.Item.Controls.CellModels;
using TorveDor.Item.Models;
using TorveDor.Item.Repositories;
using TorveDor.Item.ViewModels;
using FFImageLoading.Forms;

namespace TorveDor.Item
{
    public class ItemEntity : CalvetroEntity
    {
        /// <summary>
        /// Fixed entity name; the full card view model sends the same "Item" string as the entity
        /// name for request monitors.
        /// </summary>
        public override string EntityName => "Item";
    }

    public static class ItemModule
    {
        public static void Register(IDependencyRegistrator registrator)
        {
            registrator.Register<IItemRepository, ItemRepository>();

            // Each view model is registered together with its view, and the chat picker uses the
            // popup variant.
            registrator.RegisterViewModel<IItemListViewModel, ItemListViewModel, Views.ItemListView>();
            registrator.Register<IChatEntityHandler, Handlers.ItemChatHandler>();

            registrator.RegisterPopupViewModel<IChatAddItemViewModel, ChatAddItemViewModel, Views.ChatAddItemView>();
        }
    }
}
