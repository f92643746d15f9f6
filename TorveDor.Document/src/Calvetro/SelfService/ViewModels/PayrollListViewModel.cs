/*
 * Loads payroll slips from the document repository, groups them into sections keyed by each item's
 * creation year, and pages further slips in on demand. The constructor wires the commands, and
 * OnInitialized, the refresh command and the next-page command all call GetDataAsync, whose two
 * flags choose between a fresh first page and an appended next page. The busy flags (IsLoading,
 * IsRefreshing, IsRetrievingNextPage) and IsEndOfList are set when a load starts and reset after
 * it, so the view can drive its indicators and further paging from them. Tapping a slip either
 * opens its first attachment as a file or shows the document in a web viewer.
 */
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers.Collections;
using CyveTix.App.Controls.ViewModels;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.WebViewer;
using TorveDor.Document.Repositories;
using Calvetro.SelfService.Repositories;
using System.Linq;
using System;
using Xamarin.Forms;
using System.Windows.Input;
using Calvetro.SelfService.Cells.CellModels;
using System.Collections.Generic;
using TorveDor.Document.Models;
using System.Collections.Specialized;

namespace Calvetro.SelfService.ViewModels
{
    public class PayrollListViewModel : BaseViewModel, IPayrollListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IESSDocumentRepository _essDocumentRepository;
        private readonly IDocumentRepository _documentRepository;
        /// <summary>
        /// Position given to each new SalaryCellModel. The field keeps its value across loads, is
        /// reset to 0 whenever a new year group is created, and is incremented before each cell, so
        /// the first cell of a new group gets 1.
        /// </summary>
        private int _cellIndexer;

        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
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
        /// Set when the last page was shorter than 20 slips or a load failed. While it is set, the
        /// next-page handler fetches nothing.
        /// </summary>
        private bool _isEndOfList;
        public bool IsEndOfList
        {
            get => _isEndOfList;
            set
            {
                if (_isEndOfList == value)
                {
                    return;
                }

                _isEndOfList = value;
                OnPropertyChanged();
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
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

        private bool _isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set
            {
                if (_isRetrievingNextPage == value)
                {
                    return;
                }

                _isRetrievingNextPage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The year groups shown by the list. Each group's header is the year string used as the
        /// lookup key when slips are added.
        /// </summary>
        private ObservableRangeCollection<GroupingCollection<SalaryCellModel>> _salaryList;
        public ObservableRangeCollection<GroupingCollection<SalaryCellModel>> SalaryList
        {
            get => _salaryList;
            set
            {
                if (Equals(SalaryList, value))
                {
                    return;
                }

                _salaryList = value;
                OnPropertyChanged();
            }
        }

        private ICommand _nextPageCommand;
        public ICommand NextPageCommand
        {
            get => _nextPageCommand;
            set
            {
                if (Equals(_nextPageCommand, value))
                {
                    return;
                }

                _nextPageCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The guard, together with setting IsRetrievingNextPage before the await, drops repeated
        /// triggers while a page is in flight or after the last page. GetDataAsync clears the flag
        /// when it finishes.
        /// </summary>
        private async void HandleNextPageCommand()
        {
            if (IsEndOfList || IsRetrievingNextPage)
                return;

            IsRetrievingNextPage = true;
            await GetDataAsync(true, false);
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get => _refreshCommand;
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
        /// Reloads from the first page with IsRefreshing set instead of IsLoading.
        /// </summary>
        private async void HandleRefreshCommand()
        {
            await GetDataAsync(false, true);
        }

        public PayrollListViewModel(INavigationService navigationService, IESSDocumentRepository essDocumentRepository, IDocumentRepository documentRepository)
        {
            _navigationService = navigationService;
            _essDocumentRepository = essDocumentRepository;
            _documentRepository = documentRepository;
            AnalyticsScreenName = "SalaryList";
            Titlebar = new TitlebarViewModel(Translator.Translate("1004", "Payroll Slips"), "");
            SalaryList = new ObservableRangeCollection<GroupingCollection<SalaryCellModel>>();
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<SalaryCellModel>(HandleTapCommand);
        }
        
        /// <summary>
        /// Starts the first load as soon as the view model is initialized. Neither flag is set, so
        /// IsLoading drives the indicator.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            await GetDataAsync(false, false);
        }
        
        private async Task GetDataAsync(bool isNext, bool isRefresh)
        {
            // Cleared first so that a load can re-enable paging after an earlier short page or
            // failure. It is recomputed below from the page size.
            IsEndOfList = false;
            try
            {
                IsRefreshing = isRefresh;
                // Only the initial load, where both flags are false, shows IsLoading. Refresh and
                // next page use their own indicators.
                IsLoading = !isRefresh && !isNext;
                List<DocumentListItem> data;
                if (isNext)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");
                    data = await _essDocumentRepository.GetNextSalarySlips();
                }
                else
                {
                    // A first-page load drops all existing groups before fetching, so the grouping
                    // below starts from empty.
                    SalaryList.Clear();
                    data = await _essDocumentRepository.GetSalarySlips();
                }
                
                if (data != null)
                {
                    List<GroupingCollection<SalaryCellModel>> newData = new List<GroupingCollection<SalaryCellModel>>();
                    // A page shorter than 20 items is taken as the last one. For example, 13 slips
                    // set IsEndOfList to true, while 20 leave it false.
                    IsEndOfList = data.Count < 20;
                    foreach (var item in data)
                    {
                        var year = item.CreatedDate.Year.ToString();
                        
                        //Check whether it is already exists on SalaryList or new data
                        var found = SalaryList.Where(e => e.GroupHeader.Equals(year)).FirstOrDefault();
                        // Groups already on screen are searched first, so a next page can add
                        // slips to a year that is already shown, and only unseen years create
                        // groups in newData. For example, a page with slips from years A and B,
                        // while A is shown, adds to the A group and creates only a B group.
                        found = found ?? newData.Where(e => e.GroupHeader.Equals(year)).FirstOrDefault();

                        if (found == null)
                        {
                            _cellIndexer = 0;
                            found = new GroupingCollection<SalaryCellModel>(year);
                            newData.Add(found);
                        }
                        //Add the items
                        _cellIndexer ++;
                        // Because _cellIndexer is reset only when a group is created, slips added
                        // to an existing group continue from the field's current value. A new
                        // group receiving three slips numbers them 1, 2 and 3.
                        found.Add(new SalaryCellModel(item, _cellIndexer));
                    }

                    // New groups are added in one range call that raises an Add notification.
                    // Slips for existing groups have already been put straight into those groups.
                    SalaryList.AddRange(newData, NotifyCollectionChangedAction.Add);
                }

                // This counts year groups, not slips.
                CheckNoDataFound(SalaryList.Count);
            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                // Marking end of list after a failure stops the next-page command from retrying
                // until a refresh or reload resets the flag.
                IsEndOfList = true;
                await Utilities.ShowErrorMessage(ex.Message);
            }

            // These resets also run after both catch branches, so every indicator is cleared
            // whichever path the load took.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }

        private ICommand _tapCommand;
        public ICommand TapCommand
        {
            get => _tapCommand;
            set
            {
                if (Equals(_tapCommand, value))
                {
                    return;
                }

                _tapCommand = value;
                OnPropertyChanged();
            }
        }

        private async void HandleTapCommand(SalaryCellModel cell)
        {
            if (cell == null) return;
            // Slips with attachments open their first attachment as a file instead of the document
            // view. Errors from either repository call are reported the same way as load errors.
            if (cell.AttachmentCount > 0)
            {
                Analytics.SendEvent(AnalyticsScreenName, "SalaryAttachmentTapped");
                try
                {
                    var attachment = await _documentRepository.GetFirstAttachmentListItemAsync(cell.Id);
                    // The attachment list item supplies the document id, attachment id and file
                    // name needed to fetch the content. The content is then handed to
                    // FileHelper.LaunchFile under the same file name.
                    FileHelper.LaunchFile(await _documentRepository.GetAttachmentAsync((Guid)attachment.DocumentId, attachment.Id, attachment.AttachmentFileName), attachment.AttachmentFileName);
                }
                catch (CalvetroAuthenticationException ex)
                {
                    await Utilities.HandleAuthenticationException(ex);
                }
                catch (Exception ex)
                {
                    await Utilities.ShowErrorMessage(ex.Message);
                }
                return;
            }
            
            Analytics.SendEvent(AnalyticsScreenName, "SalaryDocumentTapped");
            // Slips without attachments open the repository's document URL in the web viewer,
            // titled with the slip's subject.
            await _navigationService.NavigateTo(typeof(IWebViewerViewModel), new WebViewerNavigationParameter(new Uri(_documentRepository.GetDocumentUrl(cell.Id)), cell.Subject, false), null, true);
            return;
        }
    }
}
