/*
 * Drives a paged list of expense claims, grouped by the year of each item's start date.
 * GetDataAsync is the single loader: initial load, pull-to-refresh and next-page requests all pass
 * through it with different flags. It clears or appends to ExpenseList and resets the busy flags
 * at the end. Tapping a cell opens that claim's card in view mode. The add button creates a new
 * claim of the configured request type and opens it in edit mode, and it is shown only when that
 * setting exists. Two MessagingCenter subscriptions, removed in OnViewDestroyed, mark the list for
 * reload or update one edited cell in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Interfaces;
using TorveDor.Expense.Cells.CellModels;
using TorveDor.Expense.Repositories;
using TorveDor.Expense.Views;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Views;
using CyveTix.App.ViewModels.BaseClasses;

using Xamarin.Forms;

namespace TorveDor.Expense.ViewModels {
    /// <inheritdoc cref="IExpenseListViewModel"/>
    public class ExpenseListViewModel : BaseViewModel, IExpenseListViewModel {
        #region COMMANDS
        /// <inheritdoc />
        public ICommand AddCommand {
            // Every setter in this class returns early on an equal value, so bindings get no
            // PropertyChanged event for no-op assignments.
            get => _addCommand;
            set {
                if (Equals(_addCommand, value)) {
                    return;
                }
                _addCommand = value;
                NotifyPropertyChanged(nameof(AddCommand));
            }
        }
        /// <inheritdoc />
        public ICommand NextPageCommand {
            get => _nextPageCommand;
            set {
                if (Equals(_nextPageCommand, value)) {
                    return;
                }
                _nextPageCommand = value;
                NotifyPropertyChanged(nameof(NextPageCommand));
            }
        }
        /// <inheritdoc />
        public ICommand RefreshCommand {
            get => _refreshCommand;
            set {
                if (Equals(_refreshCommand, value)) {
                    return;
                }
                _refreshCommand = value;
                NotifyPropertyChanged(nameof(RefreshCommand));
            }
        }
        /// <inheritdoc />
        public ICommand TapCommand {
            get => _tapCommand;
            set {
                if (Equals(_tapCommand, value)) {
                    return;
                }
                _tapCommand = value;
                NotifyPropertyChanged(nameof(TapCommand));
            }
        }
        #endregion
        #region BOOLEANS
        /// <summary>Gets or sets a value indicating whether this instance is retrieving next page.</summary>
        /// <value>
        ///   <c>true</c> if this instance is retrieving next page; otherwise, <c>false</c>.</value>
        public bool IsRetrievingNextPage {
            get => _isRetrievingNextPage;
            set {
                if (_isRetrievingNextPage == value) {
                    return;
                }
                _isRetrievingNextPage = value;
                NotifyPropertyChanged(nameof(IsRetrievingNextPage));
            }
        }
        /// <summary>Gets or sets a value indicating whether this instance is refreshing.</summary>
        /// <value>
        ///   <c>true</c> if this instance is refreshing; otherwise, <c>false</c>.</value>
        public bool IsRefreshing {
            get => _isRefreshing;
            set {
                if (_isRefreshing == value) {
                    return;
                }
                _isRefreshing = value;
                NotifyPropertyChanged(nameof(IsRefreshing));
            }
        }
        /// <summary>Gets or sets a value indicating whether this instance is end of list.</summary>
        /// <value>
        ///   <c>true</c> if this instance is end of list; otherwise, <c>false</c>.</value>
        public bool IsEndOfList {
            get => _isEndOfList;
            set {
                if (_isEndOfList == value) {
                    return;
                }
                _isEndOfList = value;
                NotifyPropertyChanged(nameof(IsEndOfList));
            }
        }
        /// <inheritdoc />
        public bool MessageVisible {
            get => _messageVisible;
            set {
                if (_messageVisible == value) {
                    return;
                }
                _messageVisible = value;
                NotifyPropertyChanged(nameof(MessageVisible));
            }
        }
        /// <inheritdoc />
        public string Message {
            get => _message;
            set {
                if (string.Equals(_message, value, StringComparison.Ordinal)) {
                    return;
                }
                _message = value;
                NotifyPropertyChanged(nameof(Message));
            }
        }
        /// <inheritdoc />
        public bool ListVisible {
            get => _listVisible;
            set {
                if (_listVisible == value) {
                    return;
                }
                _listVisible = value;
                NotifyPropertyChanged(nameof(ListVisible));
            }
        }
        #endregion
        #region COLLECTIONS
        /// <summary>Gets or sets the expense list.</summary>
        /// <value>The expense list.</value>
        public ObservableCollection<GroupingCollection<ExpenseListCellModel>> ExpenseList {
            get => _expenseList;
            set {
                if (Equals(_expenseList, value)) {
                    return;
                }
                _expenseList = value;
                NotifyPropertyChanged(nameof(ExpenseList));
            }
        }
        

        #endregion
        #region SINGLE VMs
        /// <summary>
        /// This flag is set by the "WorkflowRefresh" message and read in OnViewIsAppearing to
        /// reload the list when the view shows again.
        /// </summary>
        private bool _needsRefresh;
        /// <summary>
        /// Null when the "ExpenseClaimRequestType" setting is missing or empty. In that case no
        /// data is loaded and the add button stays hidden.
        /// </summary>
        private readonly int? _expenseClaimRequestType;
        /// <summary>Gets or sets the titlebar.</summary>
        /// <value>The titlebar.</value>
        public TitlebarViewModel Titlebar {
            get => _titlebar;
            set {
                if (Equals(_titlebar, value)) {
                    return;
                }
                _titlebar = value;
                NotifyPropertyChanged(nameof(Titlebar));
            }
        }
        /// <inheritdoc />
        public bool IsDoingAction {
            get => _isDoingAction;
            set {
                if (_isDoingAction == value) {
                    return;
                }
                _isDoingAction = value;
                NotifyPropertyChanged(nameof(IsDoingAction));
            }
        }
        /// <inheritdoc />
        public RoundButtonViewModel AddButton {
            get => _addButton;
            private set {
                if (Equals(_addButton, value)) {
                    return;
                }
                _addButton = value;
                NotifyPropertyChanged(nameof(AddButton));
            }
        }
        #endregion
        #region FIELDS
        private readonly IExpenseRepository _repository;
        private readonly INavigationService _navigationService;
        private ObservableCollection<GroupingCollection<ExpenseListCellModel>> _expenseList;
        private bool _isRetrievingNextPage;
        private bool _isRefreshing;
        private bool _isEndOfList;
        private bool _messageVisible;
        private string _message;
        private bool _listVisible;
        private TitlebarViewModel _titlebar;
        private bool _isDoingAction;
        private ICommand _addCommand;
        private ICommand _nextPageCommand;
        private ICommand _refreshCommand;
        private ICommand _tapCommand;
        private RoundButtonViewModel _addButton;
        #endregion
        #region CONSTRUCTORS
        /// <summary>
        /// Creates a new ExpenseListViewModel
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="navigationService"></param>
        /// <param name="applicationInfo"></param>
        public ExpenseListViewModel(
            IExpenseRepository repository,
            INavigationService navigationService,
            IApplicationInfo applicationInfo
        ) {
            _repository = repository;
            _navigationService = navigationService;
            ExpenseList = new ObservableCollection<GroupingCollection<ExpenseListCellModel>>();
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<ExpenseListCellModel>(HandleTapCommand);
            // The setting must hold text that int.Parse accepts, such as "7". Otherwise
            // construction throws.
            if (applicationInfo.SynergySettings["ExpenseClaimRequestType"].Value != null && !string.IsNullOrEmpty(applicationInfo.SynergySettings["ExpenseClaimRequestType"].Value.ToString())) {
                _expenseClaimRequestType = int.Parse(applicationInfo.SynergySettings["ExpenseClaimRequestType"].Value.ToString());
            }
            AnalyticsScreenName = "ExpenseClaimList";
            // Add the menu button
            AddCommand = new Command(HandleAddCommand);
            // AddButton and AddCommand share one command, so the round button and any other
            // binding to AddCommand act the same way.
            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus)) { Command = AddCommand };
            
            // Any request view model can send this message. The only effect is that the next
            // OnViewIsAppearing reloads the list.
            MessagingCenter.Subscribe<BaseRequestViewModel>(
                this, "WorkflowRefresh", sender => {
                    _needsRefresh = true;
                });
            MessagingCenter.Subscribe<BaseRequestViewModel, Request.Models.Request>(
                this, "RequestEdited", (sender,request) => {
                    // Each year group is searched for the cell whose RequestId matches the edited
                    // request. The break exits the outer loop after the first match, so only one
                    // cell is updated and redrawn.
                    foreach (var list in ExpenseList) {
                        var card = list.FirstOrDefault(x => x.RequestId.Equals(request.RequestId));
                        if (card != null) {
                            card.UpdateWithRequest(request);
                            // The redraw is needed because updating the cell model alone is not
                            // relied on to refresh the row. If the current view is not an
                            // ExpenseListView, only the model changes.
                            var view = _page.CurrentView as ExpenseListView;
                            view?.GetListView().ForceRedrawCell(card);
                            break;
                        }
                    }
                });
            Titlebar = new TitlebarViewModel(Translator.Translate("40572", "Expense Claim"), false, true);
        }
        /// <inheritdoc />
        public override void OnViewDestroyed() {
            base.OnViewDestroyed();
            // Both subscriptions are removed so MessagingCenter stops calling into this instance
            // once its view is gone.
            MessagingCenter.Unsubscribe<BaseRequestViewModel>(this, "WorkflowRefresh");
            MessagingCenter.Unsubscribe<BaseRequestViewModel, Request.Models.Request>(this, "RequestEdited");
        }
        /// <summary>Called when [view is appearing].</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected override async void OnViewIsAppearing(object sender, EventArgs e) {
            base.OnViewIsAppearing(sender, e);
            // The reload is a full one, not a refresh or next-page call, so the list is cleared
            // and IsLoading is shown.
            if (_needsRefresh) {
                await GetDataAsync();
            }
        }
        #endregion
        #region OVERRIDE METHODS
        /// <inheritdoc />
        public override void OnLoadingCancelled() {
            base.OnLoadingCancelled();
            _repository.Cancel();
        }
        /// <inheritdoc />
        protected override async void OnInitialized() {
            base.OnInitialized();
            // ListVisible stays false during the load and is set afterwards from whether any group
            // was added. For example, an empty result shows the translated "No data found."
            // message instead.
            if (_expenseClaimRequestType != null) {
                AddButton.IsVisible = true;
                ListVisible = false;
                await GetDataAsync();
                ListVisible = ExpenseList.Count > 0;
                if (!ListVisible) {
                    MessageVisible = true;
                    Message = Translator.Translate("6450", "No data found.");
                }
            } else {
                AddButton.IsVisible = false;
                MessageVisible = true;
                ListVisible = false;
                // IsLoading is cleared here directly because GetDataAsync, which normally clears
                // it, is not called in this branch.
                IsLoading = false;
                Message = Translator.Translate("41641", "No default expense claim request type has been specified.");
            }
        }
        #endregion
        #region HANDLE COMMANDS
        /// <summary>Handles the next page command.</summary>
        public async void HandleNextPageCommand() {
            // The guard skips the call once the last page was reached or while a page request is
            // running. IsRetrievingNextPage is set before GetDataAsync's first await, so a second
            // trigger arriving after that is ignored.
            if (!IsEndOfList && !IsRetrievingNextPage) {
                await GetDataAsync(true);
            }
        }
        private async void HandleAddCommand() {
            // IsDoingAction blocks repeated taps while a new card is being created. It is cleared
            // only after the try block, so the button is released after both success and failure.
            if (IsDoingAction) {
                return;
            }

            if (_expenseClaimRequestType != null) {
                AddButton.IsDoingAction = true;
                IsDoingAction = true;
                // The loader is resolved by the key "Expense", and the same key is passed to
                // LoadNewEntityCard.
                var loader = IoC.Container.Resolve<IEntityLoader<Guid>>("Expense");
                var requestTypeProperty = new RequestProperty<int?> {
                    Value = _expenseClaimRequestType.Value,
                    Name = "RequestType" //This is important for synergy
                };
                try {
                    // The result pairs a view model type (Item1) with the new entity's id (Item2).
                    // A null result means nothing is opened.
                    var newEntityCard = await loader.LoadNewEntityCard(new List<object> { requestTypeProperty }, "Expense");
                    if (newEntityCard != null) {
                        await _navigationService.NavigateTo(newEntityCard.Item1, new RequestNavigationParameter(newEntityCard.Item2, CardMode.Edit));
                    }
                } catch (CalvetroAuthenticationException ex) {
                    await Utilities.HandleAuthenticationException(ex);
                } catch (Exception ex) {
                    await Utilities.HandleException(ex);
                }
                AddButton.IsDoingAction = false;
                IsDoingAction = false;
            }
        }

        /// <summary>Handles the refresh command.</summary>
        public async void HandleRefreshCommand() {
            
            // The refresh flag makes GetDataAsync show IsRefreshing instead of IsLoading while it
            // clears and reloads the first page.
            await GetDataAsync(false, true);
        }
        /// <summary>Handles the tap command.</summary>
        /// <param name="cell">The cell.</param>
        public async void HandleTapCommand(ExpenseListCellModel cell) {
            // _itemTapped lets only one tap at a time open a card. A null cell, or a tap during a
            // pending load, does nothing.
            if (cell != null && !_itemTapped) {
                _itemTapped = true;
                cell.IsDoingAction = true;
                IEntityLoader<Guid> loader = IoC.Container.Resolve<IEntityLoader<Guid>>("Expense");
                
                AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
                try {
                    // The loader decides which view model type shows this request, and navigation
                    // opens it in view mode for the tapped id.
                    var type = await loader.LoadEntityCard(cell.RequestId);
                    await _navigationService.NavigateTo(type, new RequestNavigationParameter(cell.RequestId, CardMode.View));
                }
                catch (CalvetroAuthenticationException e) {
                    await Utilities.HandleAuthenticationException(e);
                } catch (Exception ex) {
                    await Utilities.HandleException(ex);
                }
                // These flags are reset after the try block, so the cell and further taps are
                // released even when loading or navigation fails.
                cell.IsDoingAction = false;
                _itemTapped = false;
            }
        }
        #endregion HANDLE COMMANDS
        #region PRIVATE METHODS
        private async Task GetDataAsync(bool isNext = false, bool isRefresh = false) {
            // The end-of-list flag is cleared first so that a full reload re-enables paging. The
            // catch blocks set it back to true, which stops further next-page calls after an
            // error.
            IsEndOfList = false;
            try {
                IsRefreshing = isRefresh;
                // IsLoading is shown only for a full load. Refresh shows IsRefreshing, and
                // next-page shows IsRetrievingNextPage instead.
                IsLoading = !isRefresh && !isNext;
                List<RequestListItem> headerItems;
                if (isNext) {
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");
                    IsRetrievingNextPage = true;
                    headerItems = await _repository.GetNextExpenses();
                } else {
                    // A full load or refresh empties the list before fetching, while a next-page
                    // call keeps the existing groups and appends.
                    ExpenseList.Clear();
                    headerItems = await _repository.GetExpenses();
                }

                if (headerItems != null) {
                    var currentYear = 0;
                    GroupingCollection<ExpenseListCellModel> currentGroup = null;

                    foreach (var item in headerItems) {
                        // An item without a StartDate stays in the current group.
                        if (currentGroup == null || currentYear != (item.StartDate?.Year ?? currentYear)) {
                            // A group is added to the list only when the year changes and the
                            // group holds at least one cell, so no empty group is ever added.
                            if (currentGroup != null && currentGroup.Count > 0 ) {
                                ExpenseList.Add(currentGroup);
                            }
                            // If the first item has no StartDate, currentYear stays 0 and the
                            // group's title is "0". Later dated items then start a new group.
                            if (item.StartDate != null) {
                                currentYear = item.StartDate.Value.Year;
                            }

                            // Items are grouped by consecutive runs. For example, two items from
                            // one year, then one without a StartDate, then one from another year
                            // give two groups: the first holds three cells and the second one.
                            currentGroup = new GroupingCollection<ExpenseListCellModel>(currentYear.ToString());
                        }
                        currentGroup?.Add(new ExpenseListCellModel(item));
                    }
                    // Fewer than 20 items means the last page was reached. For example, 20 items
                    // leave paging on, while 7 items stop it.
                    IsEndOfList = headerItems.Count < 20;
                    if (currentGroup != null && currentGroup.Count > 0) {
                        // The last group is added after the loop, because the year-change check
                        // only flushes earlier groups.
                        ExpenseList.Add(currentGroup);
                    }
                }
                
            }
            catch (CalvetroAuthenticationException ex) {
                IsEndOfList = true;
                await Utilities.HandleAuthenticationException(ex);
            } catch ( Exception ex) {
                IsEndOfList = true;
                await Utilities.HandleException(ex);
            }
            // These resets run after both success and the handled exceptions, so no busy indicator
            // stays on.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }
        #endregion
    }
}
