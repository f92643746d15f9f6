/*
 * Workflow notification settings screen. The switch reads and writes the stored notification flag
 * directly. The blocked request types are read from a local database table each time the view
 * appears. Tapping a blocked type deletes its row and removes it from the list. Add opens the push
 * request type list, and whatever is blocked there shows up when this screen appears again.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.DataSources;
using TorveDor.Request.Models;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// Turns workflow notifications on or off, and lists the request types whose notifications
    /// are blocked; tapping one unblocks it, Add blocks another.
    /// </summary>
    public class RequestPushSettingsViewModel : BaseViewModel, IRequestPushSettingsViewModel
    {
        private readonly IRequestSettingsDataSource _settingsDataSource;
        private readonly ISqlDataSource _sqlDataSource;
        private readonly INavigationService _navigationService;

        public RequestPushSettingsViewModel(IRequestSettingsDataSource settingsDataSource, ISqlDataSource sqlDataSource, INavigationService navigationService)
        {
            _settingsDataSource = settingsDataSource;
            _sqlDataSource = sqlDataSource;
            _navigationService = navigationService;
            AnalyticsScreenName = "RequestPushSettings";

            Titlebar = new TitlebarViewModel(Translator.Translate("224", "Workflow"));
            BlockedRequestTypes = new ObservableCollection<PushRequestTypeCellModel>();
            // Blocking happens on the pushed list screen. This screen only picks up the result on
            // its next appearance.
            AddCommand = new Command(async () => await _navigationService.NavigateTo<IPushRequestTypeListViewModel>());
            BlockedCellTapped = new Xamarin.Forms.Command<PushRequestTypeCellModel>(Unblock);
            // Only toggles whether the long explanation is shown.
            CollapseExpandDescriptionCommand = new Command(() => IsLongDescriptionVisible = !IsLongDescriptionVisible);
        }

        public TitlebarViewModel Titlebar { get; }

        public bool IsPushEnabled
        {
            // There is no backing field. Reads and writes go straight to the settings source, and
            // the change is raised after the write.
            get => _settingsDataSource.RequestNotificationsEnabled;
            set
            {
                _settingsDataSource.RequestNotificationsEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsLongDescriptionVisible { get; set; }

        public ObservableCollection<PushRequestTypeCellModel> BlockedRequestTypes { get; set; }

        public Stream BlockPushIcon => SvgIconLoader.GetStream(CoreIcons.Bell);
        public Stream AddIcon => SvgIconLoader.GetStream(CoreIcons.Plus);
        public string BlockAllText => Translator.Translate("43898", "Enable workflow notifications");
        public string BlockPushExplanation => Translator.Translate("43899", "You receive notifications for all kind of requests in your workflow. You can disable specific notifications at any time.");
        public string BlockPushExplanationPart2 => Translator.Translate("43845", "Notification types");
        public string AddButtonText => Translator.Translate("16", "Request");

        public ICommand AddCommand { get; }
        public ICommand BlockedCellTapped { get; }
        public ICommand CollapseExpandDescriptionCommand { get; }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            // Reloading on every appearance brings in types blocked on the add screen after
            // returning from it.
            LoadBlockedTypes();
        }

        private async void LoadBlockedTypes()
        {
            try
            {
                var connection = _sqlDataSource.Connection;
                // Creating the table first means the query runs on a fresh database too, where it
                // returns an empty list.
                await connection.CreateTableAsync<DBRequestType>();
                // Only rows with Blocked set are listed.
                var rows = await connection.Table<DBRequestType>().Where(t => t.Blocked).ToListAsync();
                // Rows are sorted by description and the whole collection is replaced. Each cell's
                // ID is filled from the row's Type.
                BlockedRequestTypes = new ObservableCollection<PushRequestTypeCellModel>(rows.OrderBy(r => r.Description).Select(r =>
                    new PushRequestTypeCellModel(new BlockedRequestType { ID = r.Type, RequestTypeDescription = r.Description, Blocked = r.Blocked })));
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }

        private async void Unblock(PushRequestTypeCellModel cell)
        {
            // A null cell or a cell without an item is ignored.
            if (cell?.Item == null)
            {
                return;
            }

            try
            {
                // Unblocking deletes the row keyed by the cell's ID, which holds the row's Type,
                // instead of clearing its Blocked flag.
                await _sqlDataSource.Connection.DeleteAsync<DBRequestType>(cell.Item.ID);
                // The cell leaves the list only after the delete succeeds. On failure the error is
                // shown and the cell stays.
                BlockedRequestTypes.Remove(cell);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }
    }
}
