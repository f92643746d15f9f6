/*
 * Lets the user reorder, show or hide the app's menu entries and saves those choices per item. On
 * initialization the editable menu is split into FilterList cells, which the page shows and
 * reorders, and HiddenList, which holds items not shown in the editor but still saved. Stored
 * settings keyed "menu_" plus the item identifier supply each item's selection, order and custom
 * caption. Save walks HiddenList then FilterList with one running order number, writes each
 * setting, rebuilds the application's live menu from the selected items, broadcasts
 * "FilterChanged" and navigates back. Reset rebuilds the menu and restores default order with
 * every item selected, but writes nothing until Save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Views;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Models;
using Xamarin.Forms;
using IconLabelButtonViewModel = CyveTix.App.Controls.ViewModels.IconLabelButtonViewModel;

namespace CyveTix.App.ViewModels.UserSettings
{
    /// <summary>
    /// Derived classes can override SaveMenu, HandleResetCommand, CheckMessage and LoadMenu, and
    /// they share the protected settings and application info fields.
    /// </summary>
    public class MenuEditorViewModel : BaseViewModel, IMenuEditorViewModel
    {
        readonly INavigationService _navigationService;
        protected readonly ICoreApplicationInfo _applicationInfo;
        protected readonly ICoreSettings _settings;
        MenuItem Menu;

        TitlebarViewModel titlebar;
        bool allowOrdering;
        bool isOKIconVisible;
        IconLabelButtonViewModel okButton;
        IconLabelButtonViewModel resetButton;
        bool isEditable;
        bool showMessage;
        string message;
        /// <summary>
        /// Cells the editor displays, in their current order; SaveMenu reads this order to number
        /// the items.
        /// </summary>
        ObservableListCollection<MenuEditorItemCellModel> filterList;
        /// <summary>
        /// Editable items whose ShowInEditMenu is false; they get no cell but are still saved, and
        /// they are numbered ahead of every FilterList item.
        /// </summary>
        List<IMenuItem> hiddenList;
        ICommand resetCommand;
        ICommand okCommand;

        public TitlebarViewModel Titlebar
        {
            get => titlebar;
            set
            {
                if (Equals(titlebar, value)) return;
                titlebar = value;
                OnPropertyChanged();
            }
        }

        public bool AllowOrdering
        {
            get => allowOrdering;
            set
            {
                if (allowOrdering == value) return;
                allowOrdering = value;
                OnPropertyChanged();
            }
        }

        public bool IsOKIconVisible
        {
            get => isOKIconVisible;
            set
            {
                if (isOKIconVisible == value) return;
                isOKIconVisible = value;
                OnPropertyChanged();
            }
        }

        public IconLabelButtonViewModel OKButton
        {
            get => okButton;
            set
            {
                if (Equals(okButton, value)) return;
                okButton = value;
                OnPropertyChanged();
            }
        }

        public IconLabelButtonViewModel ResetButton
        {
            get => resetButton;
            set
            {
                if (Equals(resetButton, value)) return;
                resetButton = value;
                OnPropertyChanged();
            }
        }

        public bool IsEditable
        {
            get => isEditable;
            set
            {
                if (isEditable == value) return;
                isEditable = value;
                OnPropertyChanged();
            }
        }

        public bool ShowMessage
        {
            get => showMessage;
            set
            {
                if (showMessage == value) return;
                showMessage = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get => message;
            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal)) return;
                message = value;
                OnPropertyChanged();
            }
        }

        public ObservableListCollection<MenuEditorItemCellModel> FilterList
        {
            get => filterList;
            set
            {
                if (Equals(filterList, value)) return;
                filterList = value;
                OnPropertyChanged();
            }
        }

        public List<IMenuItem> HiddenList
        {
            get => hiddenList;
            set
            {
                if (Equals(hiddenList, value)) return;
                hiddenList = value;
                OnPropertyChanged();
            }
        }
        public MenuEditorViewModel(INavigationService navigationService, ICoreApplicationInfo applicationInfo, ICoreSettings settings)
        {
            // The collection starts empty, with a MenuItemComparer and a callback that passes an
            // update to the cell's LoadData and returns true; LoadMenu or HandleResetCommand fill
            // it later.
            FilterList =
                new ObservableListCollection<MenuEditorItemCellModel>(Enumerable.Empty<MenuEditorItemCellModel>(), new MenuItemComparer(),
                    (menu, update) =>
                    {
                        menu.LoadData(update);
                        return true;
                    });

            AnalyticsScreenName = "MenuFilter";

            _settings = settings;
            _applicationInfo = applicationInfo;
            _navigationService = navigationService;

            // Each titlebar button wraps its command, so tapping it runs HandleOKCommand or
            // HandleResetCommand.
            OKCommand = new Command(HandleOKCommand);
            OKButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "Save"));
            OKButton.Command = OKCommand;

            ResetCommand = new Command(HandleResetCommand);
            ResetButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Reset), Translator.Translate("20908", "Reset"));
            ResetButton.Command = ResetCommand;

            Titlebar = new TitlebarViewModel(Translator.Translate("37463", "Edit Menu"));
            Titlebar.AddRightButton(ResetButton);
            Titlebar.AddRightButton(OKButton);

            // Ordering starts enabled, and OnViewIsDisappearing turns it off.
            AllowOrdering = true;
        }

        public ICommand ResetCommand
        {
            get => resetCommand;
            set
            {
                if (Equals(resetCommand, value)) return;
                resetCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OKCommand
        {
            get => okCommand;
            set
            {
                if (Equals(okCommand, value)) return;
                okCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Handler attached to every cell that LoadMenu and HandleResetCommand create. It stores
        /// the toggled state on the cell's menu item and on the item of the first FilterList cell
        /// with the same Identifier, which SaveMenu later reads as IsSelected.
        /// </summary>
        protected void Cell_UpdateMenuFilter(object sender, bool selected)
        {
            if (sender is MenuEditorItemCellModel cell)
            {
                cell.MenuItem.Selected = selected;
                FilterList.FirstOrDefault(f => f.MenuItem.Identifier.Equals(cell.MenuItem.Identifier)).MenuItem.Selected = selected;
            }
        }

        /// <summary>
        /// IsLoading blocks a second save while one is running; SaveMenu sets and clears it.
        /// </summary>
        void HandleOKCommand(object obj)
        {
            if (IsLoading) return;
            _page.SetLoadingText(Translator.Translate("10217", "Saving"));
            SaveMenu();
        }

        /// <summary>
        /// Numbering example: with two hidden items and three cells, the hidden items get orders 1
        /// and 2 and the cells get 3, 4 and 5 in displayed order, so the saved order follows the
        /// drag order.
        /// </summary>
        protected virtual void SaveMenu()
        {
            IsLoading = true;

            int i = 0;
            // The live menu is cleared and then refilled with the selected items only, in the same
            // sequence in which the order numbers are handed out.
            _applicationInfo.Menu.Clear();

            if (HiddenList != null)
            {
                foreach (var item in HiddenList)
                {
                    i++;
                    item.Order = i;
                    MenuSetting setting = new MenuSetting();
                    setting.IsSelected = item.Selected;
                    setting.Order = i;
                    // Hidden items store a selection and an order, but no custom caption.
                    _settings.SetMenuInfo($"menu_{item?.Identifier}", setting);
                    if (setting.IsSelected)
                    {
                        _applicationInfo.Menu.Add(item);
                    }
                }
            }

            foreach (var item in FilterList)
            {
                i++;
                item.MenuItem.Order = i;
                MenuSetting setting = new MenuSetting();
                setting.IsSelected = item.MenuItem.Selected;
                setting.Order = i;
                // A custom caption wins; otherwise the cell's displayed Caption is stored, so
                // every visible item ends up with a saved caption.
                if (item.CustomCaption != null)
                {
                    setting.CustomCaption = item.CustomCaption;
                }
                else
                {
                    setting.CustomCaption = item.Caption;
                }
                _settings.SetMenuInfo($"menu_{item.MenuItem?.Identifier}", setting);
                if (setting.IsSelected)
                {
                    _applicationInfo.Menu.Add(item.MenuItem);
                }
            }

            // Subscribers to "FilterChanged" are told that the menu changed before the page is
            // left.
            MessagingCenter.Instance.Send(this, "FilterChanged");
            _navigationService.GoBack();
            IsLoading = false;
        }

        /// <summary>
        /// Reset restores the defaults in memory only. BuildMenu regenerates the menu, every
        /// editable item is selected and put back at DefaultOrder, and both lists are rebuilt, but
        /// no setting is written until the user saves.
        /// </summary>
        protected virtual void HandleResetCommand(object obj)
        {
            if (IsLoading) return;
            _page.SetLoadingText(Translator.Translate("20908", "Reset"));

            IsLoading = true;

            _applicationInfo.BuildMenu();

            // FilterList is cleared and HiddenList is replaced, so no cell or item from the
            // previous load remains.
            FilterList.Clear();
            var menu = new List<IMenuItem>();
            HiddenList = new List<IMenuItem>();

            foreach (var item in _applicationInfo.EditableMenu)
            {
                item.Selected = true;
                item.Order = item.DefaultOrder;
                if (item.ShowInEditMenu)
                {
                    menu.Add(item);
                }
                else
                {
                    HiddenList.Add(item);
                }
            }

            // OrderBy is stable, so items that share a DefaultOrder keep their EditableMenu
            // sequence.
            foreach (var item in menu.OrderBy(o => o.Order))
            {
                // Cells take the current IsEditable and are hooked to Cell_UpdateMenuFilter like
                // the cells from LoadMenu. They start without a custom caption, so a later Save
                // stores each Caption.
                var cell = new MenuEditorItemCellModel(item, item.Selected, IsEditable, item?.IconSource);
                cell.UpdateMenuFilter += Cell_UpdateMenuFilter;
                FilterList.Add(cell);
            }

            IsLoading = false;
        }

        /// <summary>
        /// The base behavior clears any message and enables editing. OnInitialized calls it before
        /// LoadMenu, so the cells are created with the IsEditable value it sets.
        /// </summary>
        protected virtual void CheckMessage()
        {
            Message = string.Empty;
            ShowMessage = false;
            IsEditable = true;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            CheckMessage();
            LoadMenu();

            IsLoading = false;

            IsOKIconVisible = true;

            if (!_settings.TipsRead.Contains(CoreTooltips.MenuEditorWelcome)
                 && _applicationInfo.MenuType == MenuType.SingleTab)
            {
                // TOOLTIP: Only applies to Single tab style
                ShowTip(CoreTooltips.MenuEditorWelcome, Translator.Translate("44098", "Drag and drop the menu items. The first four items will become your favorites in the menu at the bottom of your screen."),
                            LayoutOptions.Center, LayoutOptions.Center, new Thickness(16));
            }
        }

        /// <summary>
        /// The shell's gesture is turned off while this page is visible and restored in
        /// OnViewIsDisappearing. The Save and Reset buttons show only when the menu is editable.
        /// </summary>
        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            if (((CalvetroApplication)Application.Current).MainPage is ShellView shell)
            {
                shell.IsGestureEnabled = false;
            }
            
            OKButton.SetVisible(IsEditable);
            ResetButton.SetVisible(IsEditable);

            base.OnViewIsAppearing(sender, e);
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            AllowOrdering = false;
            if (((CalvetroApplication)Application.Current).MainPage is ShellView shell)
            {
                shell.IsGestureEnabled = true;
            }

            base.OnViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Builds both lists from EditableMenu, first seeding it with a copy of the current Menu if
        /// it is null.
        /// </summary>
        protected virtual void LoadMenu()
        {
            var menu = new List<IMenuItem>();
            HiddenList = new List<IMenuItem>();

            if (_applicationInfo.EditableMenu == null)
            {
                _applicationInfo.EditableMenu = new List<IMenuItem>();
                _applicationInfo.EditableMenu.AddRange(_applicationInfo.Menu);
            }

            foreach (var item in _applicationInfo.EditableMenu)
            {
                // Each item starts selected. A stored setting, if present, replaces both its
                // selection and its order; otherwise the item keeps its existing Order.
                item.Selected = true;
                // An item whose lookup or checks throw is skipped and ends up in neither list.
                try
                {
                    var setting = _settings.GetMenuInfo($"menu_{item?.Identifier}");

                    if (setting != null)
                    {
                        item.Selected = setting.IsSelected;
                        item.Order = setting.Order;
                    }

                    if (item.ShowInEditMenu)
                    {
                        menu.Add(item);
                    }
                    else
                    {
                        HiddenList.Add(item);
                    }
                }
                catch
                {
                    // Do nothing
                }
            }

            // Example: stored orders 3, 1 and 2 give cells in the sequence 1, 2, 3. Items with
            // equal orders keep their EditableMenu sequence because OrderBy is stable.
            foreach (var item in menu.OrderBy(o => o.Order))
            {
                // The setting is read a second time here only to pick up a custom caption, which
                // is applied only when it contains visible text.
                var setting = _settings.GetMenuInfo($"menu_{item?.Identifier}");
                var cell = new MenuEditorItemCellModel(item, item.Selected, IsEditable, item?.IconSource);
                if (setting != null && !string.IsNullOrWhiteSpace(setting.CustomCaption))
                {
                    cell.CustomCaption = setting.CustomCaption;
                }
                cell.UpdateMenuFilter += Cell_UpdateMenuFilter;
                FilterList.Add(cell);
            }
        }

        /// <summary>
        /// Minimal INotifyPropertyChanged base nested in this view model. SetProperty compares
        /// values with the type's default equality comparer; if the value is unchanged it returns
        /// false and raises nothing. Otherwise it stores the value, runs onChanged before raising
        /// PropertyChanged for the caller's member name, and returns true.
        /// </summary>
        public class ObservableObject : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
            {
                if (EqualityComparer<T>.Default.Equals(backingStore, value))
                {
                    return false;
                }

                backingStore = value;
                onChanged?.Invoke();
                OnPropertyChanged(propertyName);
                return true;
            }

            protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
