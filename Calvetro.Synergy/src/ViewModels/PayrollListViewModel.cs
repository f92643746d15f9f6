/*
 * Loads salary slips in pages from the synergy documents repository, groups them into collections
 * keyed by creation year, and opens a tapped slip. A slip with attachments opens its first
 * attachment as a file; any other slip opens in a web viewer. The constructor wires the three
 * commands to private handlers. OnInitialized triggers the first load, RefreshCommand reloads from
 * the first page, and NextPageCommand appends the following page. All three go through
 * GetDataAsync, which sets and clears the busy flags and IsEndOfList, and those flags decide
 * whether another page may be requested.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.Helpers.Collections;
using TorveDor.Document.Repositories;
using Calvetro.Synergy.Cells.CellModels;
using Calvetro.Synergy.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.Synergy.ViewModels
{
    /// <summary>
    /// Payroll List view model.
    /// </summary>
    public class PayrollListViewModel : Core.App.ViewModels.BaseClasses.BaseViewModel, IPayrollListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ISynergyDocumentsRepository _synergyDocumentRepository;
        private readonly IDocumentRepository _documentRepository;
        /// <summary>
        /// Running position passed to each new SalaryCellModel. It is reset to 0 only when a new
        /// year group is created, and it persists between GetDataAsync calls, so items appended to
        /// an existing year group keep counting from its last value.
        /// </summary>
        private int _cellIndexer;

        #region Properties

        private TitlebarViewModel _titlebar;
        /// <summary>
        /// The titlebar.
        /// </summary>
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                    return;

                _titlebar = value;
                OnPropertyChanged(nameof(Titlebar));
            }
        }

        private bool _isEndOfList;
        /// <summary>
        /// Indicates if it's the end of the list 
        /// </summary>
        public bool IsEndOfList
        {
            get => _isEndOfList;
            set
            {
                if (_isEndOfList == value)
                    return;

                _isEndOfList = value;
                OnPropertyChanged(nameof(IsEndOfList));
            }
        }

        private bool _isRefreshing;
        /// <summary>
        /// Indicates if the list is refreshing 
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                    return;

                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private bool _isRetrievingNextPage;

        /// <summary>
        /// Indicates if it's retrieving the next page of items
        /// </summary>
        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set
            {
                if (_isRetrievingNextPage == value)
                    return;

                _isRetrievingNextPage = value;
                OnPropertyChanged(nameof(IsRetrievingNextPage));
            }
        }

        private ObservableRangeCollection<GroupingCollection<SalaryCellModel>> _salaryList;
        /// <summary>
        /// The list of <see cref="SalaryCellModel"/>.
        /// </summary>
        public ObservableRangeCollection<GroupingCollection<SalaryCellModel>> SalaryList
        {
            get => _salaryList;
            set
            {
                if (Equals(SalaryList, value))
                    return;

                _salaryList = value;
                OnPropertyChanged(nameof(SalaryList));
            }
        }

        private ICommand _nextPageCommand;
        /// <summary>
        /// The next page command.
        /// </summary>
        public ICommand NextPageCommand
        {
            get => _nextPageCommand;
            set
            {
                if (Equals(_nextPageCommand, value))
                    return;

                _nextPageCommand = value;
                OnPropertyChanged(nameof(NextPageCommand));
            }
        }

        private async void HandleNextPageCommand()
        {
            // Paging is skipped once the last page is reached or while a page request is still
            // running. The flag is set before the await so repeated triggers do not start
            // duplicate requests, and GetDataAsync clears it when it finishes.
            if (!IsEndOfList && !IsRetrievingNextPage)
            {
                IsRetrievingNextPage = true;
                await GetDataAsync(isNext: true, isRefresh: false);
            }
        }

        private ICommand _refreshCommand;
        /// <summary>
        /// The pull to refresh command.
        /// </summary>
        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (Equals(_refreshCommand, value))
                    return;

                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        private async void HandleRefreshCommand()
        {
            // A refresh checks no flags; GetDataAsync clears the list and fetches the first page
            // again.
            await GetDataAsync(isNext: false, isRefresh: true);
        }

        private ICommand _tapCommand;
        /// <summary>
        /// The tap command.
        /// </summary>
        public ICommand TapCommand
        {
            get => _tapCommand;
            set
            {
                if (Equals(_tapCommand, value))
                    return;

                _tapCommand = value;
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        private async void HandleTapCommand(SalaryCellModel cell)
        {
            if (cell != null)
            {
                // A slip with attachments downloads its first attachment and hands the file to
                // FileHelper. A slip without attachments is shown through its document URL in the
                // web viewer.
                if (cell.AttachmentCount > 0)
                {
                    Analytics.SendEvent(base.AnalyticsScreenName, "SalaryAttachmentTapped");

                    try
                    {
                        var attachment = await _documentRepository.GetFirstAttachmentListItemAsync(cell.Id);
                        var file = await _documentRepository.GetAttachmentAsync(attachment.DocumentId.Value, attachment.Id, attachment.AttachmentFileName);

                        FileHelper.LaunchFile(file, attachment.AttachmentFileName);
                    }
                    catch (CyveTix.Exceptions.CalvetroAuthenticationException aex)
                    {
                        // Authentication failures go to the shared authentication handler, while
                        // any other failure during lookup, download or launch is shown as an error
                        // message.
                        await Utilities.HandleAuthenticationException(aex);
                    }
                    catch (Exception ex)
                    {
                        await Utilities.ShowErrorMessage(ex.Message);
                    }
                }
                else
                {
                    Analytics.SendEvent(base.AnalyticsScreenName, "SalaryDocumentTapped");
                    await _navigationService.NavigateTo(typeof(IWebViewerViewModel),
                        new WebViewerNavigationParameter(new Uri(_documentRepository.GetDocumentUrl(cell.Id)), cell.Subject, false), null, true);
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for <see cref="PayrollListViewModel"/>.
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="synergyDocumentRepository">The synergy document repository.</param>
        /// <param name="documentRepository">The document repository.</param>
        public PayrollListViewModel(INavigationService navigationService, ISynergyDocumentsRepository synergyDocumentRepository, IDocumentRepository documentRepository)
        {
            this._navigationService = navigationService;
            this._synergyDocumentRepository = synergyDocumentRepository;
            this._documentRepository = documentRepository;

            // Screen name attached to every analytics event sent from this view model.
            base.AnalyticsScreenName = "SalaryList";

            Titlebar = new TitlebarViewModel(Translator.Translate("1004", "Payroll Slips"), false, true);
            // The collection is created once and later cleared and refilled in place, so views
            // bound to SalaryList keep the same instance.
            SalaryList = new ObservableRangeCollection<GroupingCollection<SalaryCellModel>>();
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<SalaryCellModel>(HandleTapCommand);
        }

        #endregion

        #region OnInitialized

        /// <inheritdoc />
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            // First load with both flags false, so GetDataAsync shows IsLoading rather than the
            // pull-to-refresh indicator.
            await GetDataAsync(isNext: false, isRefresh: false);
        }

        #endregion

        #region GetData

        /// <summary>
        /// Retrieves the salary slips and groups them by year.
        /// </summary>
        private async Task GetDataAsync(bool isNext, bool isRefresh)
        {
            // Reset at the start of every load so a refresh re-enables paging after the end was
            // reached; it is recomputed from the page size below.
            IsEndOfList = false;

            try
            {
                IsRefreshing = isRefresh;
                // IsLoading is set only for the initial load. For example, isNext=true leaves
                // IsRefreshing and IsLoading false, so only IsRetrievingNextPage, set by the
                // caller, stays true.
                IsLoading = !isRefresh && !isNext;

                List<TorveDor.Document.Models.DocumentListItem> result;
                if (isNext)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");
                    result = await _synergyDocumentRepository.GetNextSalarySlips();
                }
                else
                {
                    // Non-paging loads discard the current groups before fetching, so a refresh or
                    // first load starts again from the first page.
                    SalaryList.Clear();
                    result = await _synergyDocumentRepository.GetSalarySlips();
                }

                if (result != null)
                {
                    var tempCollection = new List<GroupingCollection<SalaryCellModel>>();

                    // A page with fewer than 20 items is treated as the last one: 20 items keep
                    // paging open, 7 items close it. If the last page has exactly 20 items, one
                    // more request returning fewer (for example 0) sets the flag.
                    IsEndOfList = result.Count < 20;

                    foreach (var item in result)
                    {
                        // Group key is the creation year as text, for example "2023".
                        var key = item.CreatedDate.Year.ToString();

                        // Existing groups are searched first so that next-page items from a year
                        // already shown extend that group. Groups first seen in this page are then
                        // looked up in tempCollection.
                        var group = SalaryList.Where(e => e.GroupHeader.Equals(key)).FirstOrDefault();
                        if (group == null)
                            group = tempCollection.Where(e => e.GroupHeader.Equals(key)).FirstOrDefault();

                        if (group == null)
                        {
                            // The counter restarts for a new year group, so numbering starts at 1
                            // within it.
                            _cellIndexer = 0;
                            group = new GroupingCollection<SalaryCellModel>(key);
                            tempCollection.Add(group);
                        }

                        _cellIndexer++;
                        group.Add(new SalaryCellModel(item, _cellIndexer));
                    }
         
                    // New groups are appended after the loop, in order of first appearance in the
                    // result, while items for existing groups were already added in place.
                    foreach (var tempGroup in tempCollection)
                    {
                        SalaryList.Add(tempGroup);
                    }
                }

                // Receives the number of year groups, not the number of slips.
                base.CheckNoDataFound(SalaryList.Count, "", false);
            }

            catch (CyveTix.Exceptions.CalvetroAuthenticationException aex)
            {
                await Utilities.HandleAuthenticationException(aex);
            }
            catch (Exception ex)
            {
                // After a general failure, paging is stopped so the list does not keep retrying.
                // An authentication failure leaves IsEndOfList false, as set at the start.
                IsEndOfList = true;
                await Utilities.ShowErrorMessage(ex.Message);
            }

            // All busy flags are cleared on success and on either failure path, so the UI leaves
            // its busy state and HandleNextPageCommand can run again.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }

        #endregion
    }
}
