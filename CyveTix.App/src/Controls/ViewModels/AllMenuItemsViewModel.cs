using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    public class AllMenuItemsViewModel : BaseUserControl<AllMenuItemsView>
    {
        private ObservableCollection<IMenuCellModel> _allItems;
        private List<IMenuCellModel> _allItemsBackup = new List<IMenuCellModel>();
        private readonly ICoreApplicationInfo _applicationInfo;
        private Xamarin.Forms.View _view;
        private Xamarin.Forms.View _background;

        public Action CloseTapped;
        public Action<MenuItemCellModel> ItemTapped;

        public LiveSearchBarViewModel SearchAllItems { get; }

        public ObservableCollection<IMenuCellModel> AllItems
        {
            get => _allItems;
            set => SetValue(ref _allItems, value);
        }

        public Stream BackIcon => SvgIconLoader.GetStream(CoreIcons.Cancel);

        public string BackCaption => Translator.Translate("8450", "Close");

        private LayoutOptions _horizontalAlignment = LayoutOptions.Center;
        public LayoutOptions HorizontalAlignment
        {
            get => _horizontalAlignment;
            private set => SetValue(ref _horizontalAlignment, value);
        }

        public ICommand CloseAllItemsCommand => new Command(HandleCloseAllItemsCommand);
        private async void HandleCloseAllItemsCommand()
        {
            AnalyticsCore.SendEvent("AllMenuItemsView", "CloseButtonTapped");
            await Close();
        }

        public ICommand BackgroundTapCommand => new Command(HandleBackgroundTapCommand);
        private async void HandleBackgroundTapCommand()
        {
            AnalyticsCore.SendEvent("AllMenuItemsView", "BackgroundTapped");
            await Close();
        }

        public AllMenuItemsViewModel(ICoreApplicationInfo applicationInfo, bool alightRight = false)
        {
            _applicationInfo = applicationInfo;

            SearchAllItems = new LiveSearchBarViewModel
            {
                Placeholder = Translator.Translate("8788", "Search"),
                CancelCommand = new Command(HandleSearchBarCancelCommand),
                SearchCommand = new Command<string>(HandleSearchBarSearchCommand)
            };

            if (alightRight)
            {
                HorizontalAlignment = LayoutOptions.End;
            }

            BuildAllItems();
        }

        public void PassViews(Xamarin.Forms.View frame, Xamarin.Forms.View background)
        {
            _view = frame;
            _background = background;
        }

        private void BuildAllItems()
        {
            if (_applicationInfo.EditableMenu == null || !_applicationInfo.IsEditMenuVisible)
            {
                return;
            }

            var allItems = new List<MenuItemCellModel>();
            foreach (var item in _applicationInfo.EditableMenu)
            {
                if (item.Menu is MenuItemCellModel cellModel)
                {
                    cellModel.CellTapped = OnAllItemsCellTapped;
                    cellModel.Caption = Translator.Translate(((NavigationMenuItem)item).TermId, item.Caption);
                    allItems.Add(cellModel);
                }
            }

            _allItemsBackup = new List<IMenuCellModel>(allItems.OrderBy(x => x.Caption));
            AllItems = new ObservableCollection<IMenuCellModel>(_allItemsBackup);
        }

        private void HandleSearchBarSearchCommand(string term)
        {
            term = term.Trim().ToLowerInvariant();

            AnalyticsCore.SendEvent("AllMenuItemsView", "Searched");

            var filteredCells = _allItemsBackup.Where(x => ((MenuItemCellModel)x).Caption.ToLowerInvariant().Contains(term));
            AllItems = new ObservableCollection<IMenuCellModel>(filteredCells);
        }

        private void HandleSearchBarCancelCommand(object obj)
        {
            AnalyticsCore.SendEvent("AllMenuItemsView", "SearchCleared");
            AllItems = new ObservableCollection<IMenuCellModel>(_allItemsBackup);
        }

        private void OnAllItemsCellTapped(MenuItemCellModel cell)
        {
            AnalyticsCore.SendEvent("AllMenuItemsView", "CellTapped");
            ItemTapped?.Invoke(cell);
        }

        public void Open()
        {
            if (_background != null)
            {
                _background.Opacity = 0;
                _background.FadeTo(1, 250, Easing.SinOut);
            }

            if (_view != null)
            {
                _view.Opacity = 0;
                _view.TranslationY = 400;
                _view.FadeTo(1, 250, Easing.SinOut);
                _view.TranslateTo(0, 0, 250, Easing.SinOut);
            }
        }

        public async Task Close()
        {
            if (_view != null)
            {
                _view.FadeTo(0, 250, Easing.SinIn);
                await _view.TranslateTo(0, 400, 250, Easing.SinIn);
            }

            if (_background != null)
            {
                _background.FadeTo(0, 250, Easing.SinIn);
            }

            CloseTapped?.Invoke();
        }
    }
}
