/*
 * Shows one week of capacity planning items and starts the add-hours flow for a tapped item.
 * GetData loads the week that contains Parameter from the hour entry repository and wraps each
 * item in a tappable cell. The first load runs in OnInitialized. Later reloads come from
 * RefreshCommand or from the "CapacityAdded" message, and both call GetData with refresh set. A
 * tapped cell goes to PSAHelpers.AddCapacityFromPlanningCell along with the planning request type
 * setting and the current user's resource id.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Controls;
using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Request.HourEntry.Controls.ViewModels;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.ViewModels
{
    public class CapacityListViewModel : BaseViewModel, ICapacityListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IHourEntryRepository _hourEntryRepository;
        /// <summary>
        /// Supplies the HourPlanningRequestType setting and the user's resource id, both of which
        /// are read only when a cell is tapped.
        /// </summary>
        private readonly IApplicationInfo _app;
        private ObservableCollection<CapacityPlanningCellModel> _capacityList;
        private bool _isRefreshing;
        /// <summary>
        /// Any date inside the week to show; GetData turns it into the week start, so setting it
        /// alone does not reload the list.
        /// </summary>
        private DateTime _parameter;
        private TitlebarViewModel _titlebar;

        public CapacityListViewModel(INavigationService navigationService, IHourEntryRepository hourEntryRepository, IApplicationInfo app)
        {
            AnalyticsScreenName = "CapacityWeekList";
            _app = app;
            _hourEntryRepository = hourEntryRepository;
            _navigationService = navigationService;
            // Pull-to-refresh reloads the same week that Parameter points to.
            RefreshCommand = new Command(() => GetData(refresh: true));

            // The title stays fixed, while GetData replaces the subtitle with the loaded week's
            // range on every load.
            Titlebar = new TitlebarViewModel(Translator.Translate("9496",
                "Capacity Planning"), true);

            // Reloads the current week whenever an add-capacity form reports a save.
            MessagingCenter.Instance.Subscribe<IAddCapacityViewModel>(this, "CapacityAdded", (obj) =>
            {
                GetData(refresh: true);
            });
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The first load runs only after base initialization has finished.
            GetData();
        }

        public ObservableCollection<CapacityPlanningCellModel> CapacityList
        {
            get => _capacityList;
            set
            {
                if (Equals(_capacityList, value))
                    return;
                _capacityList = value;
                OnPropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                    return;
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public DateTime Parameter
        {
            get => _parameter;
            set
            {
                if (DateTime.Equals(_parameter, value))
                    return;
                _parameter = value;
                OnPropertyChanged();
            }
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                    return;
                _titlebar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds the list for the week that contains Parameter. The collection is replaced
        /// before the fetch, so the old items disappear even if the request fails.
        /// </summary>
        private async void GetData(bool refresh = false)
        {
            IsRefreshing = true;

            // IsRefreshing was set just above, so this is always true; the pull-to-refresh spinner
            // is shown instead of the loading overlay.
            if (IsRefreshing)
            {
                IsLoading = false;
            }

            try
            {
                CapacityList = new ObservableCollection<CapacityPlanningCellModel>();
                var startOfWeek = DateHelper.StartOfWeek(Parameter);
                // Covers seven days, from the week start through the sixth day after it.
                var endOfWeek = startOfWeek.AddDays(6);

                // Both ends are formatted as two-digit day, abbreviated month and four-digit year,
                // joined by " - ". Because no format provider is passed, the month names follow
                // the current culture.
                Titlebar?.SetSubTitle(startOfWeek.ToString("dd MMM yyyy") + " - " +
                                      endOfWeek.ToString("dd MMM yyyy"));

                // A null result is skipped below, so the list then stays empty without any error
                // message.
                var res =
                    await _hourEntryRepository.GetCapacityWeekOverView(startOfWeek, endOfWeek, false);

                if (res != null)
                {
                    foreach (var capacityPlanningListItem in res)
                    {
                        // Each cell gets its own tap handler, and the cells are thrown away on the
                        // next load.
                        var cell = new CapacityPlanningCellModel(capacityPlanningListItem, true);
                        cell.CellTapped += CapCellTapped;
                        CapacityList.Add(cell);
                    }
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                // Authentication failures go to the shared handler, and any other error shows its
                // message. In both cases the list keeps whatever cells were added before the
                // failure.
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.ShowErrorMessage(ex.Message);
            }
            // Reached after a successful load and after either handled error, so the spinner and
            // overlay are always cleared.
            IsRefreshing = false;

            IsLoading = false;
        }

        private void CapCellTapped(object sender, CapacityPlanningCellModel e)
        {
            // Forwards the cell carried in the event arguments and ignores the sender.
            HandleTap(e);
        }

        public ICommand RefreshCommand { get; set; }

        public async void HandleTap(CapacityPlanningCellModel cell)
        {
            // A null cell does nothing.
            if (cell != null)
            {
                var selected = cell;
                // The request type comes from the HourPlanningRequestType setting; if it is
                // missing or not a number, 0 is used.
                var entryRequestType = 0;
                try
                {
                    entryRequestType = Int32.Parse(_app.SynergySettings["HourPlanningRequestType"].Value.ToString());
                }
                catch {}
                // The list view model itself is passed along with the navigation service, so the
                // helper can open the add-hours form for the selected planning item.
                await PSAHelpers.AddCapacityFromPlanningCell(this, _navigationService, selected,
                    entryRequestType, _app.UserInfo.ResourceId);
            }


        }
    }
}
