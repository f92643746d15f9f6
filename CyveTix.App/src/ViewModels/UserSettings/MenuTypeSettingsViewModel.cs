/*
 * Drives a popup for choosing the menu style from a fixed set of four tiles: Bottom, SingleTab,
 * SideTab and Top. The initial selection is the saved menu type, falling back to the application's
 * default. OnCellTapped keeps at most one tile selected and refreshes SelectedCaption. Apply sends
 * an analytics event, passes the chosen type to TypeApplied and closes the popup; storing the
 * choice is left to whoever handles TypeApplied.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PropertyChanged;
using Xamarin.Forms;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using System.Windows.Input;
using CyveTix.App.Views.UserSettings;
using CyveTix.App.Interfaces;
using CyveTix.Models;

namespace CyveTix.App.ViewModels.UserSettings
{
    public class MenuTypeSettingsViewModel : BasePopupViewModel, IMenuTypeSettingsViewModel
    {
        public ObservableCollection<MenuTypeCellModel> Types { get; private set; }

        [DoNotNotify]
        public string ApplyCaption => Translator.Translate("35629", "Apply");

        public string SelectedCaption { get; set; }

        [DoNotNotify]
        public ICommand ApplyCommand => new Command(HandleApplyCommand);


        MenuTypeCellModel _selectedCell;

        private readonly ICoreSettings _settings;
        MenuTypeSettingsView _view;

        /// <summary>
        /// Receives the applied menu type; if no handler is set, Apply only logs the event and
        /// closes.
        /// </summary>
        public Action<MenuType> TypeApplied;

        /// <summary>
        /// With no tile selected, Apply does nothing and the popup stays open.
        /// </summary>
        void HandleApplyCommand()
        {
            if (_selectedCell != null)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "ApplyTapped", _selectedCell.MenuType.ToString());
                TypeApplied?.Invoke(_selectedCell.MenuType);
                Close(true);
            }
        }

        public MenuTypeSettingsViewModel(ICoreSettings settings, ICoreApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "MenuTypeSettings";
            CanBeClosedViaSwipeDown = true;
            SetTitle(Translator.Translate("32432", "Menu Style"));
            VerticalContentAlignment = LayoutOptions.End;

            Types = new ObservableCollection<MenuTypeCellModel>
            {
                new MenuTypeCellModel(MenuType.Bottom) { Tapped = OnCellTapped },
                new MenuTypeCellModel(MenuType.SingleTab) { Tapped = OnCellTapped },
                new MenuTypeCellModel(MenuType.SideTab) { Tapped = OnCellTapped },
                new MenuTypeCellModel(MenuType.Top) { Tapped = OnCellTapped }
            };

            _settings = settings;
            _selectedCell = Types.FirstOrDefault(x => x.MenuType == _settings.MenuType);

            if (_selectedCell == null)
            {
                _selectedCell = Types.FirstOrDefault(x => x.MenuType == applicationInfo.DefaultMenuType);
            }

            // If neither the saved type nor the default type matches a tile, nothing is selected
            // and SelectedCaption stays unset.
            if (_selectedCell != null)
            {
                _selectedCell.IsSelected = true;
                UpdateSelection(_selectedCell.MenuType);
            }
        }

        /// <summary>
        /// Init runs on the view that was handed over through PassView.
        /// </summary>
        protected async override void OnInitialized()
        {
            base.OnInitialized();

            await _view?.Init();
        }

        void UpdateSelection(MenuType menuType)
        {
            SelectedCaption = MenuTypeHelper.GetMenuTypeName(menuType);
        }

        /// <summary>
        /// Taps only preview a style: selection and caption change, and nothing is applied until
        /// ApplyCommand runs.
        /// </summary>
        void OnCellTapped(MenuTypeCellModel cell)
        {
            if (_selectedCell != null)
            {
                _selectedCell.IsSelected = false;
            }

            cell.IsSelected = true;
            _selectedCell = cell;

            AnalyticsCore.SendEvent(AnalyticsScreenName, "MenuStylePreviewed", cell.MenuType.ToString());

            UpdateSelection(cell.MenuType);
        }

        internal void PassView(MenuTypeSettingsView view)
        {
            _view = view;
        }
    }
}
