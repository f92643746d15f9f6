/*
 * Builds a grouped summary of request types for a popup and opens a filtered request list when one
 * entry is tapped. On initialization the view model loads summary categories from the repository.
 * It rebuilds SummaryList as one group per category, with one cell per request type. Cancelling
 * the load forwards the cancel to the same repository. A tap navigates with a RequestMonitorItem
 * built from the tapped cell, then closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using CyveTix.Helpers.Collections;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// Each helper tests the sign of DateTime.CompareTo, which compares ticks only, so a date one
    /// tick later is GreaterThan the earlier one.
    /// </summary>
    public static class DateExtensions
    {
        public static bool GreaterThan(this DateTime originalDate, DateTime compareToDate) => originalDate.CompareTo(compareToDate) > 0;
        public static bool GreaterThanOrEqual(this DateTime originalDate, DateTime compareToDate) => originalDate.CompareTo(compareToDate) >= 0;
        public static bool LessThan(this DateTime originalDate, DateTime compareToDate) => originalDate.CompareTo(compareToDate) < 0;
        public static bool LessThanOrEqual(this DateTime originalDate, DateTime compareToDate) => originalDate.CompareTo(compareToDate) <= 0;
    }
    public class SummaryListViewModel : BasePopupViewModel, ISummaryListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IRequestRepository _requestRepository;
        private bool _itemTapped;

        public SummaryListViewModel(INavigationService navigationService, IRequestRepository requestRepository)
        {
            _requestRepository = requestRepository;
            _navigationService = navigationService;

            SetTitle(Translator.Translate("25", "Summary"));

            TapCommand = new Xamarin.Forms.Command<SummaryCellModel>(HandleTapCommand);

            SummaryList = new ObservableCollection<GroupingCollection<SummaryCellModel>>();
            AnalyticsScreenName = "SummaryList";
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _requestRepository.Cancel();
        }

        public ICommand TapCommand { get; }
        private void HandleTapCommand(SummaryCellModel cell)
        {
            // The _itemTapped flag ignores further taps while a navigation is being started, and
            // null cells are ignored as well.
            if (cell != null && !_itemTapped)
            {
                _itemTapped = true;
                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
                // The tapped cell's RequestType and Description become the filter passed to the
                // request list screen.
                RequestMonitorItem monitorItemFilter = new RequestMonitorItem
                {
                    AnalyticsEvent = "",
                    ScreenName = "RequestListFromSummary",
                    RequestType = cell.RequestType,
                    Caption = cell.Description
                };
                
                _navigationService.NavigateTo<IRequestListViewModel>(monitorItemFilter);
                // The flag is cleared before Close so later taps work again after this navigation.
                _itemTapped = false;
                Close();
            }
                
        }

        private ObservableCollection<GroupingCollection<SummaryCellModel>> _summaryList;
        public ObservableCollection<GroupingCollection<SummaryCellModel>> SummaryList
        {
            get => _summaryList;
            set
            {
                // Assigning the same instance raises no change notification.
                if (Equals(_summaryList, value)) return;
                _summaryList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Because this is async void, OnInitialized does not wait for it and the groups fill in
        /// later. Errors are caught here because they cannot reach the caller.
        /// </summary>
        private async void GetData()
        {
            try
            {
                IsLoading = true;
                List<RequestTypeCategory> summaryList = await _requestRepository.GetRequestSummaryList(false);
                // A null result leaves the current groups in place. A non-null result replaces
                // them, so an empty list leaves the view empty.
                if (summaryList != null)
                {
                    SummaryList.Clear();
                    foreach (RequestTypeCategory summaryContainer in summaryList)
                    {
                        GroupingCollection<SummaryCellModel> cellGroupList = new GroupingCollection<SummaryCellModel>(summaryContainer.CategoryDescription);
                        foreach (RequestType requestType in summaryContainer.RequestTypes)
                        {
                            cellGroupList.Add(new SummaryCellModel(requestType));
                        }
                        SummaryList.Add(cellGroupList);
                    }
                }   
            }
            catch (Exception e)
            {
                await CyveTix.App.Helpers.Utilities.ShowErrorMessage(e.Message);
            }
            // The code reaches this line after a successful load and after a handled error, so the
            // loading state is cleared in both cases.
            IsLoading = false;
        }
    }

}
