/*
 * Drives a popup in which the user picks a project to attach to a chat. A segmented bar with All,
 * Member, Manager and Search segments decides which of three observable lists is visible. Each tab
 * handler clears the search term, hides the search overlay and asks its loader for a first page.
 * The loaders share the search term, the IsDataLoading and IsRetrievingNextPage flags, and a
 * loaded flag and an end-of-list flag for each list. The view's next-page commands call the same
 * loaders with isNext true so that rows are appended, search results land in the All list, and
 * tapping a row raises EntityHandled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using Xamarin.Forms;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Project.Controls.CellModels;
using TorveDor.Project.Models;
using TorveDor.Project.Repositories;
using CyveTix.App.ViewModels.BaseClasses;

namespace TorveDor.Project.ViewModels
{
    public class ChatAddProjectViewModel : BasePopupViewModel, IChatAddProjectViewModel
    {
        /// <summary>
        /// These flags let a repeated tab tap skip its first-page load. _allLoaded is true only
        /// after a successful load made without a search term, so search results are never
        /// treated as the cached All list.
        /// </summary>
        private bool _allLoaded;
        /// <summary>
        /// Only GetMemberProjects and GetManagerProjects set these, and nothing in this class sets
        /// them back to false, so after one successful load each tab keeps its first list for the
        /// life of the view model.
        /// </summary>
        private bool _memberLoaded;
        private bool _managerLoaded;
        /// <summary>
        /// Empty for the tab views and set by a search. GetAll reads it to choose between the
        /// personal project list and SearchProject. The Member and Manager loaders ignore it.
        /// </summary>
        private string _searchParameter;
        private readonly IProjectRepository _repository;
        private readonly IApplicationInfo _applicationInfo;

        public ChatAddProjectViewModel(IProjectRepository repository,
            IApplicationInfo applicationInfo)
        {
            // This is set before the search overlay is built because the overlay constructor
            // receives it, and the analytics event in the search handler uses it too.
            AnalyticsScreenName = "ChatAddProjectView";
            _repository = repository;
            _applicationInfo = applicationInfo;

            // Each list has its own next-page command, so paging one tab never appends rows to
            // another tab's collection.
            ItemTappedCommand = new Command<ProjectListCellModel>(HandleItemTapped);
            NextPageCommand = new Command(HandleNextPageCommand);
            NextMemberPageCommand = new Command(HandleNextMemberPageCommand);
            NextManagerPageCommand = new Command(HandleNextManagerPageCommand);

            AllList = new ObservableCollection<ProjectListCellModel>();
            MemberList = new ObservableCollection<ProjectListCellModel>();
            ManagerList = new ObservableCollection<ProjectListCellModel>();

            // The overlay is created hidden by the flow below. A search only starts when the
            // overlay raises SearchStarted, which is handled by HandleSearchOverlaySearchStarted.
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName, false);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay?.SetInMonitorTab(true);
            SearchOverlay?.SetBusy(false);

            // Segment identifiers are the Tabs values cast to int, and Segments_SelectionChanged
            // compares with the same cast. The segments are added in a different order from the
            // enum, but matching goes by value: the Member segment has identifier 2 and the
            // Manager segment has 1.
            Segments = new SegmentedBarViewModel(false, false, true);
            Segments.AddSegment(Convert.ToInt32(Tabs.All), Translator.Translate("5614", "All"));
            Segments.AddSegment(Convert.ToInt32(Tabs.Member), Translator.Translate("6282", "Member"));
            Segments.AddSegment(Convert.ToInt32(Tabs.Manager), Translator.Translate("29906", "Manager"));
            // The search segment has an icon and an empty label. Selecting it only shows the
            // overlay and does not load anything.
            Segments.AddSegment(Convert.ToInt32(Tabs.Search), "", SvgIconLoader.GetStream(CoreIcons.Search));
            Segments.SelectionChanged += Segments_SelectionChanged;
        }

        /// <summary>
        /// Maps a segment identifier to its tab handler. An identifier that matches no Tabs value
        /// is ignored.
        /// </summary>
        private void Segments_SelectionChanged(object sender, int identifier)
        {
            if (identifier == Convert.ToInt32(Tabs.All))
            {
                HandleAllTabTapped();
            }
            else if (identifier == Convert.ToInt32(Tabs.Manager))
            {
                HandleManagerTabTapped();
            }
            else if (identifier == Convert.ToInt32(Tabs.Member))
            {
                HandleMemberTabTapped();
            }
            else if (identifier == Convert.ToInt32(Tabs.Search))
            {
                HandleSearchTab();
            }
        }

        /// <summary>
        /// HandleAllTabTapped is async void and is not awaited, so initialization returns while the
        /// first All page may still be loading. The All segment is then marked as selected to match
        /// the list shown.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            SetTitle(Translator.Translate("43786", "Select Project"));
            SearchOverlay?.SetBusy(false);
            SearchOverlay?.Hide(false);
            HandleAllTabTapped();
            Segments.SelectSegment(Convert.ToInt32(Tabs.All));
        }

        /// <summary>
        /// Raised by HandleItemTapped. The subscriber receives the chosen project's number with the
        /// Project attachment type.
        /// </summary>
        public event EventHandler<EntityResult> EntityHandled;

        #region Properties
        private SegmentedBarViewModel _segments;
        public SegmentedBarViewModel Segments
        {
            get { return _segments; }
            set
            {
                if (Equals(_segments, value))
                    return;

                _segments = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<ProjectListCellModel> _allList;
        public ObservableCollection<ProjectListCellModel> AllList
        {
            get { return _allList; }
            set
            {
                // This compares through the getter, which returns the backing field, so assigning
                // the same collection raises no change notification.
                if (Equals(AllList, value))
                    return;

                _allList = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<ProjectListCellModel> _memberList;
        public ObservableCollection<ProjectListCellModel> MemberList
        {
            get { return _memberList; }
            set
            {
                if (Equals(MemberList, value))
                    return;

                _memberList = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<ProjectListCellModel> _managerList;
        public ObservableCollection<ProjectListCellModel> ManagerList
        {
            get { return _managerList; }
            set
            {
                if (Equals(ManagerList, value))
                    return;

                _managerList = value;
                OnPropertyChanged();
            }
        }

        private bool _isAllListVisible;
        public bool IsAllListVisible
        {
            get { return _isAllListVisible; }
            set
            {
                if (_isAllListVisible == value)
                    return;

                _isAllListVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isMemberListVisible;
        public bool IsMemberListVisible
        {
            get { return _isMemberListVisible; }
            set
            {
                if (_isMemberListVisible == value)
                    return;

                _isMemberListVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isManagerListVisible;
        public bool IsManagerListVisible
        {
            get { return _isManagerListVisible; }
            set
            {
                if (_isManagerListVisible == value)
                    return;

                _isManagerListVisible = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// True only during a first-page load (isNext false). Appended pages use
        /// IsRetrievingNextPage instead, so the view can show a full loading state or a bottom
        /// spinner.
        /// </summary>
        private bool _isDataLoading;
        public bool IsDataLoading
        {
            get { return _isDataLoading; }
            set
            {
                if (_isDataLoading == value)
                    return;

                _isDataLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set when a page comes back with zero items, and HandleNextPageCommand stops requesting
        /// pages after that. A first-page load recomputes it.
        /// </summary>
        private bool _isEndOfAllList;
        public bool IsEndOfAllList
        {
            get { return _isEndOfAllList; }
            set
            {
                if (_isEndOfAllList == value)
                    return;

                _isEndOfAllList = value;
                OnPropertyChanged();
            }
        }

        private bool _isEndOfMemberList;
        public bool IsEndOfMemberList
        {
            get { return _isEndOfMemberList; }
            set
            {
                if (_isEndOfMemberList == value)
                    return;

                _isEndOfMemberList = value;
                OnPropertyChanged();
            }
        }

        private bool _isEndOfManagerList;
        public bool IsEndOfManagerList
        {
            get { return _isEndOfManagerList; }
            set
            {
                if (_isEndOfManagerList == value)
                    return;

                _isEndOfManagerList = value;
                OnPropertyChanged();
            }
        }

        private bool _isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get { return _isRetrievingNextPage; }
            set
            {
                if (_isRetrievingNextPage == value)
                    return;

                _isRetrievingNextPage = value;
                OnPropertyChanged();
            }
        }

        private SearchOverlayViewModel _searchOverlay;
        public SearchOverlayViewModel SearchOverlay
        {
            get { return _searchOverlay; }
            set
            {
                if (Equals(_searchOverlay, value))
                    return;

                _searchOverlay = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads a page into AllList. With isNext false and a cached All list it returns at once.
        /// Otherwise it requests either the user's projects sorted by name ascending or the search
        /// results for _searchParameter. A first page replaces the list and a next page appends to
        /// it. The loading flags are cleared after the try block, so they also reset when an
        /// exception is caught and handled.
        /// </summary>
        private async Task GetAll(bool isNext)
        {
            if (!isNext && _allLoaded)
                return;

            IsRetrievingNextPage = isNext;
            var userId = _applicationInfo.UserInfo.ResourceId;

            // Example: a first load sets IsDataLoading true and IsRetrievingNextPage false, and a
            // next-page load sets the reverse.
            IsDataLoading = !isNext;

            try
            {
                List<ProjectListItem> items = null;

                if (string.IsNullOrEmpty(_searchParameter))
                {
                    items = await _repository.GetPersonalProjectList(userId, SortingOption.NameAscending, false, null, isNext);
                }
                else
                {
                    items = await _repository.SearchProject(_searchParameter, isNext);
                }

                // A null result leaves the current rows untouched.
                if (items != null)
                {
                    // Clearing only on a first page means a new search or tab reload replaces the
                    // old rows, while paging adds to them.
                    if (!isNext)
                        AllList.Clear();

                    foreach (var item in items)
                    {
                        var model = new ProjectListCellModel(item);
                        AllList.Add(model);
                    }
                }

                CheckNoDataFound(AllList.Count);
                // An empty page marks the end. For example, after pages of 20, 20 and 0 rows,
                // IsEndOfAllList becomes true and further next-page commands do nothing.
                IsEndOfAllList = items.Count == 0;
                // This is set only after a successful load, so a failed first load is tried again
                // on the next tap of All. After a search it stays false. Tapping All then reloads
                // the personal list instead of keeping the search results.
                _allLoaded = string.IsNullOrEmpty(_searchParameter);
            }
            catch (CalvetroAuthenticationException authEx)
            {
                await Utilities.HandleAuthenticationException(authEx);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // These lines run after success and after either catch, so the indicators are reset
            // whatever the outcome.
            IsRetrievingNextPage = false;
            IsDataLoading = false;

            // This clears the overlay's busy state, which matters when the load was started by a
            // search.
            SearchOverlay?.SetBusy(false);
        }

        /// <summary>
        /// Works like GetAll, but with a filter for projects where the user is project manager. It
        /// always requests the personal list and ignores the search term. The loading flags reset
        /// after the try block in the same way.
        /// </summary>
        private async Task GetManagerProjects(bool isNext)
        {
            if (_managerLoaded && !isNext)
                return;

            IsRetrievingNextPage = isNext;
            var userId = _applicationInfo.UserInfo.ResourceId;

            IsDataLoading = !isNext;

            try
            {
                var filters = new List<IFilter>();
                // The filter is passed to the repository together with the name sort. The Member
                // tab uses the same field with false, so these two tabs ask for opposite values of
                // IsProjectManager.
                filters.Add(new BoolFilter("and", nameof(DataModels.ProjectListData.IsProjectManager), true));

                var items = await _repository.GetPersonalProjectList(userId, SortingOption.NameAscending, false, filters, isNext);

                if (items != null)
                {
                    if (!isNext)
                        ManagerList.Clear();

                    foreach (var item in items)
                    {
                        var model = new ProjectListCellModel(item);
                        ManagerList.Add(model);
                    }
                }

                CheckNoDataFound(ManagerList.Count);
                IsEndOfManagerList = items.Count == 0;
                _managerLoaded = true;
            }
            catch (CalvetroAuthenticationException authEx)
            {
                await Utilities.HandleAuthenticationException(authEx);
            }
            catch (Exception ex)
            {

                await Utilities.HandleException(ex);
            }

            IsRetrievingNextPage = false;
            IsDataLoading = false;
        }

        /// <summary>
        /// This mirrors GetManagerProjects with the IsProjectManager filter set to false, filling
        /// MemberList and its own loaded and end flags.
        /// </summary>
        private async Task GetMemberProjects(bool isNext)
        {
            if (_memberLoaded && !isNext)
                return;

            var userId = _applicationInfo.UserInfo.ResourceId;

            IsDataLoading = !isNext;

            IsRetrievingNextPage = isNext;
            try
            {
                var filters = new List<IFilter>();
                filters.Add(new BoolFilter("and", nameof(DataModels.ProjectListData.IsProjectManager), false));

                var items = await _repository.GetPersonalProjectList(userId, SortingOption.NameAscending, false, filters, isNext);

                if (items != null)
                {
                    CheckNoDataFound(items.Count);
                    if (!isNext)
                        MemberList.Clear();

                    foreach (var item in items)
                    {
                        var model = new ProjectListCellModel(item);
                        MemberList.Add(model);
                    }
                }

                CheckNoDataFound(MemberList.Count);
                IsEndOfMemberList = items.Count == 0;
                _memberLoaded = true;
            }
            catch (CalvetroAuthenticationException authEx)
            {
                await Utilities.HandleAuthenticationException(authEx);
            }
            catch (Exception ex)
            {

                await Utilities.HandleException(ex);
            }

            IsRetrievingNextPage = false;
            IsDataLoading = false;
        }

        private ICommand _nextPageCommand;
        public ICommand NextPageCommand
        {
            get { return _nextPageCommand; }
            set
            {
                if (Equals(_nextPageCommand, value))
                    return;

                _nextPageCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _nextManagerPageCommand;
        public ICommand NextManagerPageCommand
        {
            get { return _nextManagerPageCommand; }
            set
            {
                if (Equals(_nextManagerPageCommand, value))
                    return;

                _nextManagerPageCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _nextMemberPageCommand;
        public ICommand NextMemberPageCommand
        {
            get { return _nextMemberPageCommand; }
            set
            {
                if (Equals(_nextMemberPageCommand, value))
                    return;

                _nextMemberPageCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _itemTappedCommand;
        public ICommand ItemTappedCommand
        {
            get { return _itemTappedCommand; }
            set
            {
                if (Equals(_itemTappedCommand, value))
                    return;

                _itemTappedCommand = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Runs when the All list asks for more rows. Once the end is reached no request is made,
        /// and IsRetrievingNextPage is cleared again on both paths.
        /// </summary>
        private async void HandleNextPageCommand(object obj)
        {
            if (IsEndOfAllList)
            {
                // DO NOTHING
            }
            else
            {
                await GetAll(true);
            }

            IsRetrievingNextPage = false;
        }

        /// <summary>
        /// This is the Manager tab's paging path. It stops once a page comes back empty.
        /// </summary>
        private async void HandleNextManagerPageCommand(object obj)
        {
            if (IsEndOfManagerList)
            {
                // DO NOTHING
            }
            else
            {
                await GetManagerProjects(true);
            }

            IsRetrievingNextPage = false;
        }

        /// <summary>
        /// This is the Member tab's paging path. It stops once a page comes back empty.
        /// </summary>
        private async void HandleNextMemberPageCommand(object obj)
        {
            if (IsEndOfMemberList)
            {
                // DO NOTHING
            }
            else
            {
                await GetMemberProjects(true);
            }

            IsRetrievingNextPage = false;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// A null search argument is ignored. The All cache flag is reset so GetAll(false) isn't
        /// skipped. The results then replace the All list, which is shown in place of the Member
        /// or Manager list.
        /// </summary>
        private async void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            if (e == null)
                return;

            Analytics.SendEvent(AnalyticsScreenName, "SearchTapped");

            _allLoaded = false;
            // The term has to be stored before GetAll runs, because GetAll reads it to choose
            // SearchProject over the personal list.
            _searchParameter = e.SearchTerm;
            IsAllListVisible = true;
            IsMemberListVisible = false;
            IsManagerListVisible = false;
            await GetAll(false);
        }

        private void HandleSearchTab()
        {
            // This only shows the overlay. The search request starts later, when the overlay
            // raises SearchStarted.
            SearchOverlay?.Show();
        }

        private void HandleItemTapped(ProjectListCellModel obj)
        {
            // Only the project number and the Project attachment type are passed to subscribers.
            // The popup's caller decides what to do with them.
            EntityHandled?.Invoke(this, new EntityResult { Identifier = obj.ProjectNumber, Type = ChatAttachmentType.Project });
        }

        /// <summary>
        /// These values become the segment identifiers: All is 0, Manager is 1, Member is 2 and
        /// Search is 3.
        /// </summary>
        enum Tabs
        {
            All,
            Manager,
            Member,
            Search
        }

        /// <summary>
        /// Shows only the member list and hides the overlay. The cached member list is reused if it
        /// loaded before.
        /// </summary>
        private async void HandleMemberTabTapped()
        {
            IsAllListVisible = false;
            IsMemberListVisible = true;
            IsManagerListVisible = false;
            SearchOverlay?.Hide(false);
            // Clearing the term here means a later All load requests the personal list instead of
            // the last search.
            _searchParameter = String.Empty;
            await GetMemberProjects(false);
        }

        /// <summary>
        /// Shows only the manager list and hides the overlay. GetManagerProjects returns at once if
        /// the manager list already loaded.
        /// </summary>
        private async void HandleManagerTabTapped()
        {
            SearchOverlay?.Hide(false);
            _searchParameter = String.Empty;
            IsAllListVisible = false;
            IsMemberListVisible = false;
            IsManagerListVisible = true;
            await GetManagerProjects(false);
        }

        /// <summary>
        /// The term is cleared before GetAll so that the personal list is requested. If All already
        /// loaded without a search, GetAll returns at once and the existing rows are shown again.
        /// </summary>
        private async void HandleAllTabTapped()
        {
            IsAllListVisible = true;
            IsMemberListVisible = false;
            IsManagerListVisible = false;
            SearchOverlay?.Hide(false);
            _searchParameter = String.Empty;
            await GetAll(false);
        }
        #endregion
    }
}
