/*
 * Loads the user's overdue hour entries and overdue capacity items from the repository and groups
 * them into day groups by end date. The groups are exposed as a bindable list for the view.
 * GetData runs on initialization, on the refresh command, and when a "CapacityAdded" or
 * "refreshlist" message arrives, and each load supersedes any earlier one still in flight. Tapping
 * a cell either opens an hour mini card or starts capacity entry. Realize events call the
 * repository, update the cell, and then remove it from its group, dropping the group once it is
 * empty.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Request.HourEntry.Controls.ViewModels;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Helpers.Collections;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.ViewModels
{
    public class OverdueListViewModel : BaseViewModel, IOverdueListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IHourEntryRepository _hourEntryRepository;

        /// <summary>
        /// Holds the application info; HandleTap reads its settings for the capacity request type
        /// and its user info for the resource id.
        /// </summary>
        public IApplicationInfo _app { get; }

        public OverdueListViewModel(IHourEntryRepository hourEntryRepository, INavigationService navigationService, IApplicationInfo app)
        {
            AnalyticsScreenName = "Overdue Hours";
            // True when the week request-type setting is null or its text is empty; for example ""
            // has Length 0 and gives true, while any non-empty text gives false. GetData uses this
            // to decide whether hour cells get realize handlers and capacity cells get a tap
            // handler.
            _allowToRealizeOrEdit = app.SynergySettings["TimesheetRequestTypeWeek"].Value == null || !(app.SynergySettings["TimesheetRequestTypeWeek"].Value.ToString().Length > 0);
            _app = app;

            _navigationService = navigationService;
            _hourEntryRepository = hourEntryRepository;

            // The refresh command reloads the whole list the same way the message subscriptions
            // do.
            RefreshCommand = new Command(() => GetData(true));

            Titlebar = new TitlebarViewModel(
                Translator.Translate("43953", "Overdue hours"),
                true);

            // These subscriptions are registered with this instance as subscriber, so messages
            // sent by the add-capacity and mini-card view models trigger a full reload here.
            MessagingCenter.Instance.Subscribe<IAddCapacityViewModel>(this, "CapacityAdded", obj =>
            {
                GetData(true);
            });
            MessagingCenter.Instance.Subscribe<IHourEntryMiniCardViewModel>(this, "refreshlist", obj =>
            {
                GetData(true);
            });
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Initial load once the base class reports the view model is initialized.
            GetData(false);
        }

        private ObservableCollection<GroupingDateCollection<BaseCellModel>> _overdueList;

        public ObservableCollection<GroupingDateCollection<BaseCellModel>> OverdueList
        {
            get { return _overdueList; }
            set
            {
                // The property setters raise change notification only when the value actually
                // changes.
                if (Equals(_overdueList, value))
                {
                    return;
                }

                _overdueList = value;
                OnPropertyChanged();
            }
        }

        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        private ICommand _refreshCommand;

        public ICommand RefreshCommand
        {
            get { return _refreshCommand; }
            set
            {
                if (Equals(_refreshCommand, value))
                {
                    return;
                }

                _refreshCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set for 500 ms after a new-duration tap so that repeated taps in that window open no
        /// second picker.
        /// </summary>
        private bool doubleTapPreventer;
        private bool _allowToRealizeOrEdit;
        /// <summary>
        /// Incremented by every GetData call. Each load keeps its own number and compares it after
        /// its awaits, so a stale load stops there. For example, call A gets 1 and call B gets 2;
        /// when A resumes, 1 != 2 and A returns without adding anything.
        /// </summary>
        private int _loadVersion;

        private async void GetData(bool refresh)
        {
            // Replaced before the awaits, so the view shows an empty list while data loads; the
            // final adds go into whichever instance is current when they run.
            OverdueList = new ObservableCollection<GroupingDateCollection<BaseCellModel>>();
            int version = ++_loadVersion;
            try
            {
                List<GroupingDateCollection<BaseCellModel>> list = new List<GroupingDateCollection<BaseCellModel>>();
                var hourList = await _hourEntryRepository.GetOverdue();
                var capacityList = await _hourEntryRepository.GetCapacityOverdue(); ;
                if (version != _loadVersion)
                {
                    return;
                }
                if (hourList != null)
                {
                    foreach (var item in hourList)
                    {
                        // The header text is the full day name followed by the date, taken from
                        // the item's end date.
                        string dateString = DateHelper.FullDayName(item.EndDate) + ", " + DateHelper.DateOnlyFromDate(item.EndDate);

                        // Groups are matched by calendar day with a linear search. Hour items and
                        // capacity items share this list, so both kinds on the same day land in
                        // one group.
                        var group = list.FirstOrDefault(l => DateHelper.IsSameDay(item.EndDate, l.GroupedDate.Date));
                        if (group == null)
                        {
                            // A new group is keyed by the date part of EndDate, which is what the
                            // later sort and the same-day lookups compare against.
                            group = new GroupingDateCollection<BaseCellModel>(dateString, item.EndDate.Value.Date);
                            list.Add(group);
                        }
                        WeekListCellModel cell = new WeekListCellModel(item);
                        cell.CellTapped += Cell_CellTapped;
                        if (_allowToRealizeOrEdit)
                        {
                            cell.RealizeEvent += Cell_RealizeEvent;
                            cell.RealizeNewDurationEvent += Cell_RealizeNewDurationEvent;
                        }

                        group.Add(cell);
                    }
                }
                if (capacityList != null)
                {
                    foreach (var item in capacityList)
                    {
                        string dateString = DateHelper.FullDayName(item.EndDate) + ", " + DateHelper.DateOnlyFromDate(item.EndDate);

                        var group = list.FirstOrDefault(l => DateHelper.IsSameDay(item.EndDate, l.GroupedDate.Date));
                        if (group == null)
                        {
                            group = new GroupingDateCollection<BaseCellModel>(dateString, item.EndDate.Value.Date);
                            list.Add(group);
                        }
                        CapacityPlanningCellModel cell = new CapacityPlanningCellModel(item, true);
                        // Capacity cells get a tap handler only when realizing or editing is
                        // allowed, so otherwise tapping them does nothing here.
                        if (_allowToRealizeOrEdit)
                            cell.CellTapped += CapCellTapped;
                        group.Add(cell);
                    }
                }
                // Groups are added in ascending date order. Within a group, hour cells come before
                // capacity cells because they were added first.
                foreach (var item in list.OrderBy(l => l.GroupedDate))
                {
                    OverdueList.Add(item);
                }
            }
            catch (CalvetroAuthenticationException authEx)
            {
                // Authentication failures get their own handling; any other exception shows its
                // message. Both paths fall through, so the empty-state check and the loading flags
                // still run after an error.
                await Utilities.HandleAuthenticationException(authEx);
            }
            catch (Exception ex)
            {
                await Utilities.ShowErrorMessage(ex.Message);
            }

            // Passes the final group count to the base class's no-data check once loading has
            // finished.
            CheckNoDataFound(OverdueList.Count, "");
            IsLoading = false;
            IsRefreshing = false;
        }

        private void CapCellTapped(object sender, CapacityPlanningCellModel e)
        {
            HandleTap(e);
        }

        private void Cell_CellTapped(object sender, BaseCellModel e)
        {
            HandleTap(e);
        }

        private void Cell_RealizeNewDurationEvent(object sender, HourEntryListItem e)
        {
            // The first tap sets the guard and starts a background task that clears it after 500
            // ms.
            if (!doubleTapPreventer)
            {
                doubleTapPreventer = true;
                System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(() =>
                {
                    System.Threading.Thread.Sleep(500);
                    doubleTapPreventer = false;
                });
                t.Start();

                WeekListCellModel cell = sender as WeekListCellModel;
                // The picker is resolved and cast to its concrete type so DoneTapped can be
                // attached. The handler writes the chosen duration to the item, marks the cell
                // busy, realizes with that duration and closes the flyout.
                DurationPickerViewModel vm = IoC.Container.Resolve<IDurationPickerViewModel>() as DurationPickerViewModel;
                vm.DoneTapped += (donesender, donee) =>
                {
                    e.Duration = donee;
                    cell.StartBusyStatus();
                    Realize(cell, donee);
                    
                    vm.Close(true);
                };
                // The flyout opens with the item's current duration as its starting value.
                _navigationService.ShowFlyout<IDurationPickerViewModel>(vm, e.Duration);
            }
        }

        private void Cell_RealizeEvent(object sender, HourEntryListItem e)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "RealizeTapped");
            // Passing 0 makes Realize use the plain realize call, which keeps the entry's existing
            // duration.
            Realize(sender as WeekListCellModel, 0);
        }

        private async void Realize(WeekListCellModel cell, double newDuration)
        {
            try
            {
                cell.StartBusyStatus();
                RealizeResult result = null;
                // Only a positive duration selects the new-duration call; 0 or a negative value
                // falls back to plain realize.
                if (newDuration > 0)
                {
                    result = await _hourEntryRepository.RealizeWithNewDuration(cell.Item.RequestID, newDuration, null, false);
                }
                else
                {
                    result = await _hourEntryRepository.Realize(cell.Item.RequestID, null, false);
                }

                // When mandatory fields are missing, the busy state is cancelled and the edit card
                // opens in mandatory-action mode; the cell stays in the list.
                if (result.ResultType == RealizeResult.RealizeResultType.RealizeResultTypeMandatoryFields)
                {
                    cell.CancelBusyStatus();
                    await _navigationService.NavigateTo<IRequestCardEditViewModel>(new RequestNavigationParameter(result.Request.RequestId, CardMode.MandatoryAction, result.Action));
                    return;
                }

                cell.Item.Status = 1;
                // The realized duration is read back from the returned request to refresh the
                // cell's displayed text, and null from the helper becomes an empty string.
                var dur = (RequestProperty<double?>)result.Request.RequestProperties.FirstOrDefault(p => p.Name.Equals("DurationInHourRealized"));
                if (dur != null)
                    cell.Duration = PSAHelpers.DurationStringFromQuantity(dur.Value) ?? "";
                cell.FinishBusyStatus();
                NotificationService.ShowNotificationBarOnly(Translator.Translate("41861", "Your hours have been submitted"), string.Empty, 0);

                // The group is found by reference before the delay. The one-second wait keeps the
                // finished cell visible before it is removed, and an emptied group is removed too.
                var group = OverdueList.FirstOrDefault(g => g.Any(i => i == cell));
                if (group != null)
                {
                    await Task.Delay(1000);
                    group.Remove(cell);
                    if (!group.Any())
                    {
                        OverdueList.Remove(group);
                    }
                }
            }
            catch (CalvetroAuthenticationException authEx)
            {
                await Utilities.HandleAuthenticationException(authEx);
            }
            catch (Exception ex)
            {
                // On a general failure the busy state is cancelled so the cell can be used again,
                // and the error message is shown.
                cell.CancelBusyStatus();
                await Utilities.ShowErrorMessage(ex.Message);
            }
        }

        private TitlebarViewModel _titlebar;

        public TitlebarViewModel Titlebar
        {
            get { return _titlebar; }
            private set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Dispatches on the cell's runtime type: capacity cells start capacity entry, hour cells
        /// open the mini card, and any other type is ignored.
        /// </summary>
        public async void HandleTap(BaseCellModel cell)
        {
            var capCell = cell as CapacityPlanningCellModel;
            if (capCell != null)
            {
                int requestType = 0;
                try
                {
                    // If the setting is missing or not an integer, the empty catch leaves
                    // requestType at 0.
                    requestType = int.Parse(_app.SynergySettings["HourPlanningRequestType"].Value.ToString());
                }
                catch { }

                await PSAHelpers.AddCapacityFromPlanningCell(this, _navigationService, capCell, requestType, _app.UserInfo.ResourceId);
            }
            else
            {
                var hourCell = cell as WeekListCellModel;
                if (hourCell != null)
                {
                    // The mini card receives the request id and the non-project flag so it can
                    // load the right kind of hour entry.
                    await _navigationService.NavigateTo<IHourEntryMiniCardViewModel>(new HourEntryMiniCardParameter { RequestId = hourCell.Item.RequestID, IsNonProjectHour = hourCell.Item.IsNonProject });
                }
            }
        }
    }
}
