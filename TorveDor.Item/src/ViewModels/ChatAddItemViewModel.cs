/*
 * Popup view model that lets a chat user pick an item. It loads recent items when initialized and
 * reloads with a search term each time the search overlay starts a search. A tap raises
 * EntityHandled with the item's code as an Item attachment. GetData is the single loader: the
 * stored search parameter decides whether it searches or loads recent items, it rebuilds ItemList
 * in place, and it resets the busy indicators after either path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using TorveDor.Item.Controls.CellModels;
using TorveDor.Item.Handlers;
using TorveDor.Item.Models;
using TorveDor.Item.Repositories;
using Xamarin.Forms;

namespace TorveDor.Item.ViewModels
{
    public class ChatAddItemViewModel : BasePopupViewModel, IChatAddItemViewModel
    {
        #region Members

        private readonly IItemRepository _repository;
        
        /// <summary>
        /// Last parameter sent by the search overlay. It stays null until the first search, and
        /// GetData reads it to choose between searching and loading recent items.
        /// </summary>
        private SearchParameter _searchParameter;

        #endregion

        #region .ctor

        public ChatAddItemViewModel(IItemRepository repository)
        {
            AnalyticsScreenName = "ChatAddItemView";

            _repository = repository;

            ItemList = new ObservableCollection<ItemListCellModel>();

            SetTitle(Translator.Translate("14580", "Select Item"));

            TapItemCommand = new Command<ItemListCellModel>(HandleTapCommand);

            SearchOverlay = new SearchOverlayViewModel(
                    Translator.Translate("43867", "Search Items"),
                    true, AnalyticsScreenName, false);

            // Every search started in the overlay stores its parameter and reloads the list.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay?.SetInMonitorTab(true);
            SearchOverlay?.SetBusy(false);
        }

        /// <summary>
        /// Raised on tap; listeners receive the item code as Identifier and ChatAttachmentType.Item
        /// as Type.
        /// </summary>
        public event EventHandler<EntityResult> EntityHandled;

        #endregion

        #region Private Methods

        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            Analytics.SendEvent(AnalyticsScreenName, "SearchStarted");

            _searchParameter = e;
            GetData();
        }

        #endregion

        #region Public Properties

        protected override void OnInitialized()
        {
            base.OnInitialized();

            GetData();
        }

        private ObservableCollection<ItemListCellModel> _itemList;

        public ObservableCollection<ItemListCellModel> ItemList
        {
            get { return _itemList; }
            set
            {
                // Assigning the same instance again raises no change notification.
                if (Equals(ItemList, value))
                {
                    return;
                }

                _itemList = value;
                OnPropertyChanged(nameof(ItemList));
            }
        }

        private bool _isDataLoading;

        public bool IsDataLoading
        {
            get { return _isDataLoading; }
            set
            {
                if (_isDataLoading == value)
                {
                    return;
                }

                _isDataLoading = value;
                OnPropertyChanged(nameof(IsDataLoading));
            }
        }

        public ICommand TapItemCommand { get; }

        private SearchOverlayViewModel _searchOverlay;

        public SearchOverlayViewModel SearchOverlay
        {
            get { return _searchOverlay; }
            private set
            {
                if (Equals(_searchOverlay, value))
                {
                    return;
                }

                _searchOverlay = value;
                OnPropertyChanged(nameof(SearchOverlay));
            }
        }

        private void HandleTapCommand(ItemListCellModel item)
        {
            Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");            
            // The identifier is the tapped cell's item code converted to a string.
            EntityHandled?.Invoke(this, new EntityResult { Identifier = item.ItemCode.ToString(), Type = ChatAttachmentType.Item });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Because the method is async void, callers continue without waiting; progress is shown
        /// through IsDataLoading, IsLoading and the overlay's busy state.
        /// </summary>
        private async void GetData()
        {
            IsDataLoading = true;

            try
            {
                List<InventoryItem> list = null;

                // Example: a term "bolt" calls GetItems("bolt") with the overlay busy, while a
                // null parameter or empty term loads recent items with IsLoading shown.
                if (_searchParameter != null && !string.IsNullOrEmpty(_searchParameter.SearchTerm))
                {
                    SearchOverlay.SetBusy(true);
                    list = await _repository.GetItems(_searchParameter.SearchTerm);
                }
                else
                {
                    IsLoading = true;
                    list = await _repository.GetRecentItems();
                }

                // A null result leaves the current list untouched, but a non-null result, even an
                // empty one, clears it. Items are added to the existing collection instead of
                // replacing it, so bound views receive clear and add notifications.
                if (list != null)
                {
                    ItemList.Clear();
                    foreach (var item in list)
                    {
                        var vm = new ItemListCellModel(item);

                        ItemList.Add(vm);
                    }
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                // Authentication failures go to the shared authentication handler, and every other
                // exception goes to the general handler tagged "GetData".
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex, null, "GetData");
            }

            // These resets run after both the success and the caught-exception paths, so the
            // indicators stop either way.
            SearchOverlay.SetBusy(false);
            IsLoading = false;
            IsDataLoading = false;
        }

        #endregion
    }
}
