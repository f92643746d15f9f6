/*
 * Builds and runs a master data sync screen that sorts three kinds of data into a "downloaded"
 * list and an "available" list, lets the user tick entries, and downloads the ticked ones. The
 * three kinds are problems with solutions, hours, and materials per warehouse. OnInitialized calls
 * GetData, which takes the first division found in the work items. GetData queries local tables
 * for the newest record of each kind, builds one cell per kind or warehouse, and puts each cell in
 * a list according to the result. Each cell's ItemChecked event runs HandleSelections, which keeps
 * the segment badges, the selected count and the download button state in step. DownloadNowCommand
 * runs HandleDownloadNow, which shows a progress popup, fetches the ticked data (materials through
 * UpdateWarehouse) and then calls GetData again. Both repositories have IgnoreOnline set to true
 * while data is loaded or downloaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// One instance serves one screen, and every field below is shared between the load path
    /// (GetData) and the download path (HandleDownloadNow).
    /// </summary>
    public class SynchronizeDataViewModel : BaseFieldServiceViewModel, ISynchronizeDataViewModel
    {
        #region Fields
        private readonly INavigationService _navigation;
        private readonly ISqlDataSource _sqlDataSource;
        private readonly IWorkRepository _repository;
        private readonly IMasterDataRepository _masterDataRepository;
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISettings _settings;
        private readonly ISettingsDataSource _settingsDataSource;

        /// <summary>
        /// Set by GetData from the first division in the work items and reused by every repository
        /// call during a later download.
        /// </summary>
        private string _division;
        private ConnectionTitlebarViewModel _titlebar;
        /// <summary>
        /// Holds 1 when at least one cell is ticked and 0.5 otherwise, as set by HandleSelections.
        /// GetData resets it to 1 before loading.
        /// </summary>
        private double _isDownloadButtonInactive;
        private bool _isDownloadButtonEnabled;
        private SegmentedBarViewModel _segments;
        private bool _buttonsAreVisible;
        private ObservableCollection<SyncDataCellModel> _items;
        private ObservableCollection<SyncDataCellModel> _downloadedItems;
        private bool _alreadyDownloadedIsVisible;
        private bool _availableIsVisible;
        private int _selectedCount;
        private bool _isDataLoading;
        private ICommand _downloadNowCommand;
        #endregion

        #region Constructors
        public SynchronizeDataViewModel(
            INavigationService navigation,
            IWorkRepository repository,
            IMasterDataRepository masterDataRepository,
            ISqlDataSource sqlDataSource,
            ISettings settings,
            ISettingsDataSource settingsDataSource,
            IApplicationInfo applicationInfo)
        {
            // Sent as the screen name with the analytics event raised in HandleDownloadNow.
            AnalyticsScreenName = "SynchronizeDataView";

            // Dependency Injection
            _applicationInfo = applicationInfo;
            _settings = settings;
            _settingsDataSource = settingsDataSource;
            _sqlDataSource = sqlDataSource;
            _repository = repository;
            _masterDataRepository = masterDataRepository;
            _navigation = navigation;

            // Must exist before HandleReachability runs, because that method sets the title bar's
            // connection status.
            Titlebar = new ConnectionTitlebarViewModel(Translator.Translate("8837", "Master data"), "", true);

            // HandleDownloadNow is async void, so it catches its own exceptions; the command
            // cannot observe them.
            DownloadNowCommand = new Command(HandleDownloadNow);

            Segments = new SegmentedBarViewModel();
            // Segment identifiers are the Segment enum cast to int, and the SelectionChanged
            // handler and UpdateSegmentCount look segments up by those same ints.
            Segments.AddSegment((int)Segment.Available, Translator.Translate("57067", "Available"), null, (Color)Application.Current.Resources["SecundaryAccentColor"], (Color)Application.Current.Resources["ButtonForeground"], true);
            Segments.AddSegment((int)Segment.Downloaded, Translator.Translate("38728", "Downloaded"), null, (Color)Application.Current.Resources["SecundaryAccentColor"], (Color)Application.Current.Resources["ButtonForeground"], true);
            // Shows exactly one list at a time. Any identifier other than Available shows the
            // downloaded list.
            Segments.SelectionChanged += (sender, identifier) =>
            {
                if (identifier == (int)Segment.Available)
                {
                    AvailableIsVisible = true;
                    AlreadyDownloadedIsVisible = false;
                }
                else
                {
                    AvailableIsVisible = false;
                    AlreadyDownloadedIsVisible = true;
                }
            };
        }
        #endregion

        #region Properties
        public ConnectionTitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }
                _titlebar = value;
                RaisePropertyChanged();
            }
        }
        public double IsDownloadButtonInactive
        {
            get => _isDownloadButtonInactive;
            set
            {
                if (_isDownloadButtonInactive == value)
                {
                    return;
                }
                _isDownloadButtonInactive = value;
                RaisePropertyChanged();
            }
        }
        public bool IsDownloadButtonEnabled
        {
            get => _isDownloadButtonEnabled;
            set
            {
                if (_isDownloadButtonEnabled == value)
                {
                    return;
                }
                _isDownloadButtonEnabled = value;
                RaisePropertyChanged();
            }
        }
        public SegmentedBarViewModel Segments
        {
            get => _segments;
            set
            {
                if (Equals(_segments, value))
                {
                    return;
                }
                _segments = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Upper-cased with the invariant culture so the label is the same whatever the device
        /// culture.
        /// </summary>
        public string SelectedText => Translator.TranslateToDo("Selected").ToUpperInvariant();
        public string DownloadNowText => Translator.Translate("32572", "Download");
        public bool ButtonsAreVisible
        {
            get => _buttonsAreVisible;
            set
            {
                if (_buttonsAreVisible == value)
                {
                    return;
                }
                _buttonsAreVisible = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// The "available" list, holding cells with no matching local record. GetData replaces it
        /// with a new collection on each load.
        /// </summary>
        public ObservableCollection<SyncDataCellModel> Items
        {
            get => _items;
            set
            {
                if (Equals(_items, value))
                {
                    return;
                }
                _items = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// The "downloaded" list, holding cells whose data already has a local record; for problems
        /// and hours that record also needs a LastUpdated value. It is replaced on each load like
        /// Items.
        /// </summary>
        public ObservableCollection<SyncDataCellModel> DownloadedItems
        {
            get => _downloadedItems;
            set
            {
                if (Equals(_downloadedItems, value))
                {
                    return;
                }
                _downloadedItems = value;
                RaisePropertyChanged();
            }
        }
        public bool AlreadyDownloadedIsVisible
        {
            get => _alreadyDownloadedIsVisible;
            set
            {
                if (_alreadyDownloadedIsVisible == value)
                {
                    return;
                }
                _alreadyDownloadedIsVisible = value;
                RaisePropertyChanged();
            }
        }
        public bool AvailableIsVisible
        {
            get => _availableIsVisible;
            set
            {
                if (_availableIsVisible == value)
                {
                    return;
                }
                _availableIsVisible = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Total of ticked cells across both lists, computed by HandleSelections.
        /// </summary>
        public int SelectedCount
        {
            get => _selectedCount;
            set
            {
                if (_selectedCount == value)
                {
                    return;
                }
                _selectedCount = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Stays true for the whole of GetData. IsLoading is cleared earlier, so the page can show
        /// while warehouses are still being checked.
        /// </summary>
        public bool IsDataLoading
        {
            get => _isDataLoading;
            set
            {
                if (_isDataLoading == value)
                {
                    return;
                }
                _isDataLoading = value;
                RaisePropertyChanged();
            }
        }
        public ICommand DownloadNowCommand
        {
            get => _downloadNowCommand;
            set
            {
                if (_downloadNowCommand == value)
                {
                    return;
                }
                _downloadNowCommand = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Attached to every cell's ItemChecked event so that ticking or unticking any cell
        /// recounts the selection.
        /// </summary>
        private void Cell_ItemChecked(object sender, EventArgs e)
        {
            HandleSelections();
        }
        /// <summary>
        /// Rebuilds both lists from scratch. It runs on first show and again after each download.
        /// </summary>
        private async Task GetData()
        {
            // Starts on the Downloaded segment with its list visible, and sets the button factor
            // to 1 until HandleSelections recomputes it.
            IsDataLoading = true;
            AlreadyDownloadedIsVisible = true;
            Segments.SelectSegment((int)Segment.Downloaded);
            AvailableIsVisible = false;
            IsDownloadButtonInactive = 1d;

            // New collections drop every cell from the previous load, together with any ticks the
            // user made on them.
            Items = new ObservableCollection<SyncDataCellModel>();
            DownloadedItems = new ObservableCollection<SyncDataCellModel>();

            _repository.IgnoreOnline = true;
            _masterDataRepository.IgnoreOnline = true;

            // Only the first division is used: with divisions "A" and "B", every later query and
            // download uses "A".
            var divisions = await _repository.GetDivisionsFromWork();
            if (!divisions.Any())
            {
                // With no divisions, both lists stay empty, the buttons are hidden and a message
                // is shown. The method then returns before HandleReachability and before the
                // IgnoreOnline reset near its end.
                IsLoading = false;
                IsDataLoading = false;
                ButtonsAreVisible = false;
                await Utilities.ShowMessage(Translator.TranslateToDo("No items in your service list to get data from"));
                return;
            }
            else
            {
                _division = divisions.First();
            }

            #region Problems
            // Takes the newest problem row for the division. A row with a LastUpdated value puts a
            // dated cell in the downloaded list; otherwise an undated cell goes into the available
            // list.
            var problem = await _sqlDataSource.Connection.Table<DBProblem>()
                .Where(w => w.Division == _division)
                .OrderByDescending(o => o.LastUpdated)
                .FirstOrDefaultAsync();
            if (problem != null && problem.LastUpdated != null)
            {
                var downloadedItem = new SyncDataCellModel(
                    SyncItemType.ProblemSolutions,
                    Translator.Translate("25594", "Date last updated") + ": " + DateHelper.DateTimeFromDate(problem.LastUpdated),
                    string.Empty,
                    string.Empty);
                downloadedItem.ItemChecked += Cell_ItemChecked;
                DownloadedItems.Add(downloadedItem);
            }
            else
            {
                var item = new SyncDataCellModel(SyncItemType.ProblemSolutions, string.Empty, string.Empty, string.Empty);
                item.ItemChecked += Cell_ItemChecked;
                Items.Add(item);
            }
            #endregion

            #region Hours
            // Uses the same rule as for problems, applied to hour rows.
            var hours = await _sqlDataSource.Connection.Table<DBHourItem>()
                .Where(w => w.Division == _division)
                .OrderByDescending(o => o.LastUpdated)
                .FirstOrDefaultAsync();
            if (hours != null && hours.LastUpdated != null)
            {
                var downloadedItem = new SyncDataCellModel(
                    SyncItemType.Hours,
                    Translator.Translate("25594", "Date last updated") + ": " + DateHelper.DateTimeFromDate(hours.LastUpdated),
                    string.Empty,
                    string.Empty);
                downloadedItem.ItemChecked += Cell_ItemChecked;
                DownloadedItems.Add(downloadedItem);
            }
            else
            {
                var item = new SyncDataCellModel(SyncItemType.Hours, string.Empty, string.Empty, string.Empty);
                item.ItemChecked += Cell_ItemChecked;
                Items.Add(item);
            }
            #endregion

            // Updates the badges and button once the two fixed cells exist, before the slower
            // per-warehouse queries begin.
            HandleSelections();

            // Ends the page's main loading state here, while IsDataLoading stays set until the
            // materials are done.
            IsLoading = false;

            #region Materials
            // Adds one cell per warehouse, keyed by warehouse code. A cell counts as downloaded
            // when any material row exists for that division and warehouse, even without a
            // LastUpdated value.
            var warehouses = await _masterDataRepository.GetWarehouses(_division, string.Empty);
            foreach (var warehouse in warehouses.Data)
            {
                var material = await _sqlDataSource.Connection.Table<DBMaterialItem>()
                    .Where(w => w.Division == _division && w.WarehouseCode == warehouse.Code)
                    .OrderByDescending(o => o.LastUpdated)
                    .FirstOrDefaultAsync();
                if (material != null)
                {
                    var downloadedItem = new SyncDataCellModel(
                        SyncItemType.Materials,
                        Translator.Translate("25594", "Date last updated") + ": " + DateHelper.DateTimeFromDate(material.LastUpdated),
                        warehouse.Code,
                        warehouse.Description);
                    downloadedItem.ItemChecked += Cell_ItemChecked;
                    DownloadedItems.Add(downloadedItem);
                }
                else
                {
                    var item = new SyncDataCellModel(SyncItemType.Materials, string.Empty, warehouse.Code, warehouse.Description);
                    item.ItemChecked += Cell_ItemChecked;
                    Items.Add(item);
                }
            }
            #endregion

            // Runs again so that the counts include the warehouse cells.
            HandleSelections();

            // Reapplies the connection state, which may hide the buttons, before the repositories
            // return to normal online behaviour.
            HandleReachability();
            IsDataLoading = false;
            _repository.IgnoreOnline = false;
            _masterDataRepository.IgnoreOnline = false;
        }
        /// <summary>
        /// Writes the count into the segment's UnreadCount, which serves as the badge number.
        /// Nothing happens if Segments is null or no segment has that identifier.
        /// </summary>
        private void UpdateSegmentCount(Segment identifier, int newCount)
        {
            var segment = Segments?.Segments.FirstOrDefault(x => x.Identifier == (int)identifier);
            if (segment != null)
            {
                segment.UnreadCount = newCount;
            }
        }
        /// <summary>
        /// Example: 3 available cells with 1 ticked and 2 downloaded cells with 2 ticked give
        /// badges of 3 and 2, SelectedCount 3, an enabled button and a factor of 1. With nothing
        /// ticked, the button is disabled and the factor is 0.5.
        /// </summary>
        private void HandleSelections()
        {
            UpdateSegmentCount(Segment.Available, Items.Count);
            UpdateSegmentCount(Segment.Downloaded, DownloadedItems.Count);
            var count = Items.Count(i => i.IsChecked);
            var downloadedCount = DownloadedItems.Count(i => i.IsChecked);
            SelectedCount = count + downloadedCount;
            IsDownloadButtonEnabled = SelectedCount > 0;
            IsDownloadButtonInactive = IsDownloadButtonEnabled ? 1d : 0.5;
        }
        /// <summary>
        /// Works in this order: free field descriptions, ticked downloaded warehouses, ticked
        /// available warehouses, hours, then problems with solutions. It then marks the popup done,
        /// broadcasts the result, closes the popup after a delay and reloads the lists.
        /// </summary>
        private async void HandleDownloadNow(object obj)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "DownloadNowTapped");
            var viewModel = new ProgressViewModel(_repository, _masterDataRepository);
            viewModel.SetTitle(Translator.TranslateToDo("Updating work for today and tomorrow"));
            // The popup is awaited before the sliding menu is locked and any download starts.
            await _navigation.ShowPopUpAsync<IProgressViewModel>(viewModel, null, true);

            // The sliding menu stays locked from here until the download ends, so the user cannot
            // navigate away mid-download.
            SetSlidingMenuLocked(true);
            try
            {
                _masterDataRepository.IgnoreOnline = true;

                viewModel.UpdateProgress(new ProgressEventArgs { Type = ProgressEventArgs.UpdateType.JustMessage, ProgressMainText = Translator.Translate("43795", "Retrieving...") });
                viewModel.SetTitle(Translator.Translate("42064", "Download Master Data"));
                await _masterDataRepository.GetFreeFieldDescriptions();

                // A deferred query, so Count() re-evaluates the filter on every loop pass.
                var warehouses = DownloadedItems.Where(w => w.SyncItemType == SyncItemType.Materials && w.IsChecked);
                // The counter runs from 1 within each group, so progress reads 1/2, 2/2 for two
                // ticked downloaded warehouses and restarts at 1 for the available group.
                var index = 1;

                foreach (var warehouse in warehouses)
                {
                    index = await UpdateWarehouse(viewModel, warehouses.Count(), index, warehouse, Translator.Translate("17136", "Updating..."));
                }

                index = 1;
                var availableItems = Items.Where(w => w.SyncItemType == SyncItemType.Materials && w.IsChecked);
                foreach (var warehouse in availableItems)
                {
                    index = await UpdateWarehouse(viewModel, availableItems.Count(), index, warehouse, Translator.Translate("36888", "Downloading in progress"));
                }

                #region Hours
                // Hours are fetched once if the hours cell is ticked in either list.
                var isChecked = DownloadedItems.FirstOrDefault(j => j.SyncItemType == SyncItemType.Hours && j.IsChecked);
                var wasUnchecked = Items.FirstOrDefault(j => j.SyncItemType == SyncItemType.Hours && j.IsChecked);
                if (isChecked != null ||
                    wasUnchecked != null)
                {
                    await _masterDataRepository.GetHourItems(_division, true);
                }
                #endregion

                #region Problems & Solutions
                var isProblemChecked = DownloadedItems.FirstOrDefault(j => j.SyncItemType == SyncItemType.ProblemSolutions && j.IsChecked);
                var wasProblemUnchecked = Items.FirstOrDefault(j => j.SyncItemType == SyncItemType.ProblemSolutions && j.IsChecked);
                if (isProblemChecked != null ||
                    wasProblemUnchecked != null)
                {
                    // Makes one solutions call per problem returned for the division, one after
                    // another.
                    var problems = await _masterDataRepository.GetProblems(_division);
                    foreach (var item in problems.Data)
                    {
                        await _masterDataRepository.GetSolutions(item.ProblemId);
                    }
                }
                #endregion

                _masterDataRepository.IgnoreOnline = false;
                viewModel.SetDone();
                SetSlidingMenuLocked(false);

                // Sent with the sender typed as ISynchronizeDataViewModel, so subscribers must
                // register with that sender type to receive "DataSynchronized".
                MessagingCenter.Send(this as ISynchronizeDataViewModel, "DataSynchronized");
                // Waits one second, then closes the popup through the main thread, because the
                // ContinueWith body does not run on the UI thread.
                await Task.Delay(1000).ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.Close(true);
                    });
                });

                // Not awaited, so the method goes on to the finally block while the lists are
                // rebuilt.
                GetData();
            }
            catch (Exception ex)
            {
                // SetDone lifts the progress popup's close block, so that Close shuts it.
                viewModel.SetDone();
                await viewModel.Close(true);
                await Utilities.HandleException(ex);
            }
            finally
            {
                // Runs on both the success and the failure path, so the repository flag and the
                // menu lock are reset even after an exception.
                _masterDataRepository.IgnoreOnline = false;
                SetSlidingMenuLocked(false);
            }
        }

        /// <summary>
        /// Updates the progress popup for one warehouse, downloads its materials and serial or
        /// batch numbers if the cell is ticked, and returns index + 1 so the caller can carry the
        /// counter forward. Example: with total 4, index 1 shows 1/4 at 0% and index 3 shows 3/4 at
        /// 50%. A total of 0 shows 100%.
        /// </summary>
        private async Task<int> UpdateWarehouse(ProgressViewModel viewModel, int total, int index, SyncDataCellModel warehouse, String message)
        {
            viewModel.UpdateProgress(
                new ProgressEventArgs
                {
                    Type = ProgressEventArgs.UpdateType.MessageWithPercentage,
                    ProgressMainText = message + " " + warehouse.Name,
                    ProgressSubText = $"{index}/{total} {Translator.Translate("9516", "Material")}",
                    Percentage = total == 0 ? 1 : ((index - 1d) / total)
                });

            if (warehouse.IsChecked)
            {
                // The fourth argument is true, the same value that is passed for hours and serial
                // numbers elsewhere in this class.
                var result = await _masterDataRepository.GetMaterialItems(_division, warehouse.Key, string.Empty, true);
                var matIndex = 0;
                // The server version decides how serial and batch numbers are fetched. Below 254.2
                // there is one call per batch or serial item; from 254.2 on there is a single call
                // for the whole warehouse with a null item code.
                var version = _applicationInfo.ServerInfo.ServerVersion;

                // The inner percentage starts after the plain items. Example: 10 items with 6
                // plain ones give 50%, 60%, 70% and 80% for the four batch or serial items.
                matIndex = result.Data.Count(a => a.IsBatchItem != true && a.IsSerialNumberItem != true);
                foreach (var item in result.Data.Where(a => (a.IsBatchItem == true || a.IsSerialNumberItem == true)))
                {
                    if (version < 254.2)
                        await _masterDataRepository.GetSerialNumbers(_division, warehouse.Key, item.ItemCode, true, string.Empty);

                    // Carries only a percentage, with no main text or subtext.
                    viewModel.UpdateProgress(
                        new ProgressEventArgs
                        {
                            Type = ProgressEventArgs.UpdateType.MessageWithPercentage,
                            Percentage = ((matIndex - 1d) / result.Data.Count())
                        });
                    matIndex++;
                }

                if (version >= 254.2)
                {
                    // Shows the serial/batch subtext with the same warehouse percentage that was
                    // shown before the materials call.
                    viewModel.UpdateProgress(
                        new ProgressEventArgs
                        {
                            Type = ProgressEventArgs.UpdateType.MessageWithPercentage,
                            ProgressSubText = $"{index}/{total} {Translator.Translate("7811", "Serial / batch numbers")}",
                            Percentage = total == 0 ? 1 : ((index - 1d) / total)
                        });

                    await _masterDataRepository.GetSerialNumbers(_division, warehouse.Key, null, true, string.Empty);
                }
            }
            // The counter advances even for an unticked cell, so the numbering stays in step with
            // total.
            index++;

            return index;
        }

        #endregion

        #region Overrides
        /// <summary>
        /// async void override. It applies the connection state first, clears conflict mode when
        /// the application info is the field service type, and loads the data. Afterwards it shows
        /// the first-sync tip unless that tip's identifier is already in TipsRead.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            HandleReachability();

            {
                IsLoading = true;
                if (_applicationInfo is FieldServiceApplicationInfo fsai)
                {
                    fsai.IsConflictMode = false;
                }

                await GetData();
            }

            if (!_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.FirstMasterDataSync))
            {
                ShowTip(
                    identifier: FieldServiceTooltips.FirstMasterDataSync,
                    text: Translator.Translate("43951", "The 'downloaded' list shows the master data that has been downloaded. The 'available' list shows which master data has not yet been downloaded. Make sure you regularly download and update the master data."),
                    horizontalAlignment: LayoutOptions.Center,
                    verticalAlignment: LayoutOptions.Center,
                    margin: new Thickness(16));
            }
        }

        /// <summary>
        /// Called from OnInitialized and at the end of GetData. It sets the title bar status and
        /// shows the buttons only when the device reports internet access.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();

            if (_settings.GetBoolValue("FieldServiceLocal"))
            {
                Titlebar.SetStatus(ConnectionStatus.Offline);
            }

            // Any network state other than full internet access, including a limited or local-only
            // one, counts as disconnected here and hides the buttons.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Titlebar.SetStatus(ConnectionStatus.Disconnected);
                ButtonsAreVisible = false;
            }
            else
            {
                Titlebar.SetStatus(ConnectionStatus.Connected);
                ButtonsAreVisible = true;
            }
        }
        #endregion

        /// <summary>
        /// Its values 0 and 1 are the segment identifiers added in the constructor.
        /// </summary>
        enum Segment
        {
            Available,
            Downloaded
        }

    }
}
