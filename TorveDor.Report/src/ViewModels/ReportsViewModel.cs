/*
 * Loads report names and URLs from the report repository into bindable cell models and opens a
 * tapped report in the web viewer. OnInitialized sets the analytics name and title bar spacing
 * from Parameter and then starts GetData. Parameter.IsAccount chooses the account or main-menu
 * report settings and also decides whether an account id is added to the opened URL. Leaving the
 * view or cancelling the loading overlay cancels the repository's pending calls, and the refresh
 * command reruns the same load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using TorveDor.Report.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using TorveDor.Report.Cells.CellModels;
using TorveDor.Report.Models;
using TorveDor.Report.Repositories;
using Xamarin.Forms;

namespace TorveDor.Report.ViewModels
{
    /// <summary>
    /// Reports view model
    /// </summary>
    /// <seealso cref="BaseViewModel" />
    /// <seealso cref="TorveDor.Report.ViewModels.IReportsViewModel" />
    public class ReportsViewModel : BaseViewModel, IReportsViewModel
    {
        #region Constructor

        private readonly IReportRepository _repository;
        private readonly ISynergyConnection _synergyConnection;
        private readonly INavigationService _navigationService;
        private bool _loadingOverlayIsVisible;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportsViewModel"/> class.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="navigationService">The navigation service.</param>
        public ReportsViewModel(IReportRepository repository, ISynergyConnection synergyConnection, INavigationService navigationService)
        {
            _repository = repository;
            _synergyConnection = synergyConnection;
            _navigationService = navigationService;

            Titlebar = new TitlebarViewModel(Translator.Translate("37213", "Reports"), "");

            Reports = new ObservableCollection<ReportCellModel>();
            TapCommand = new Command<ReportCellModel>(HandleTapCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            // The empty-list message appends a hint about where reports are configured to the base
            // no-data label.
            CustomNoDataFound = NoDataFoundLabel + "\n" + Translator.Translate("41687", "Go to your 'Mobile preferences' in Calvetro Synergy Enterprise and set the reports which should be available here.");
        }

        /// <summary>
        /// Called when [initialized].
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Account lists and menu lists are tracked under separate analytics screen names, and
            // a null Parameter counts as the menu list.
            AnalyticsScreenName = Parameter != null && Parameter.IsAccount ? "ReportAccountList" : "ReportList";

            // Phones always reserve title bar space. Other idioms reserve it only when there is no
            // account, meaning Parameter is null or AccountId is Guid.Empty. For example, a tablet
            // with a real account id gets false.
            ReserveSpaceForTitleBar = Device.Idiom == TargetIdiom.Phone || Device.Idiom != TargetIdiom.Phone && (Parameter == null || Parameter.AccountId.Equals(Guid.Empty));

            // GetData is async void, so initialization returns before the data arrives. Its
            // exceptions are handled inside GetData itself.
            GetData(false);
        }

        /// <summary>
        /// Called when [view is disappearing].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Cancels any repository request still in flight so that it stops once the view is
            // gone.
            _repository.Cancel();
        }

        /// <summary>
        /// Called when [loading cancelled].
        /// </summary>
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _repository.Cancel();
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        private async void GetData(bool refreshing)
        {
            try
            {
                // The overlay is shown before the request and is hidden after the catch blocks, on
                // both success and failure.
                LoadingOverlayIsVisible = true;

                List<ReportItem> reportList;
                if (Parameter != null && Parameter.IsAccount)
                {
                    reportList = await _repository.GetAccountReports();
                }
                else
                {
                    reportList = await _repository.GetMenuReports();
                }

                // A null list leaves the current Reports untouched. A non-null list replaces them
                // entirely, so an empty result clears the list.
                if (reportList != null)
                {
                    Reports.Clear();
                    foreach (ReportItem item in reportList)
                    {
                        Reports.Add(new ReportCellModel(item));
                    }
                }
            }
            catch (CalvetroAuthenticationException authenticationException)
            {
                // Authentication failures get their own handling. Any other exception only shows
                // its message. In both cases the method continues below to reset the loading
                // flags.
                await Utilities.HandleAuthenticationException(authenticationException);
            }
            catch (Exception e)
            {
                await Utilities.ShowErrorMessage(e.Message);
            }

            // This runs after both success and failure, so the no-data state reflects whatever
            // Reports holds at that point, for example zero items after a failed first load.
            CheckNoDataFound(Reports.Count, string.Empty);

            IsLoading = false;
            IsRefreshing = false;
            LoadingOverlayIsVisible = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether [loading overlay is visible].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [loading overlay is visible]; otherwise, <c>false</c>.
        /// </value>
        public bool LoadingOverlayIsVisible
        {
            get => _loadingOverlayIsVisible;
            set
            {
                // Notification is raised only on a real change, so setting the same value twice
                // does not refresh bindings.
                if (_loadingOverlayIsVisible == value) return;
                _loadingOverlayIsVisible = value;
                RaisePropertyChanged(() => LoadingOverlayIsVisible);
            }
        }

        /// <inheritdoc />
        public TitlebarViewModel Titlebar { get; set; }

        /// <inheritdoc />
        public bool ReserveSpaceForTitleBar { get; set; }

        /// <inheritdoc />
        public ReportsMonitorItem Parameter { get; set; }

        /// <inheritdoc />
        public bool IsRefreshing { get; set; }

        /// <inheritdoc />
        public ObservableCollection<ReportCellModel> Reports { get; set; }

        /// <inheritdoc />
        public string CustomNoDataFound { get; }

        #endregion

        #region Commands

        /// <inheritdoc />
        public ICommand TapCommand { get; }

        private void HandleTapCommand(ReportCellModel cell)
        {
            if (cell != null)
            {
                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");

                // The report address is the connection base URL, then "/docs/", then the cell's
                // relative URL, so a base B and a cell URL R give B/docs/R.
                string url = _synergyConnection.Url + "/docs/" + cell.URL;

                if (Parameter != null)
                {
                    // The account id is added only for account lists with a non-empty id. It is
                    // joined with an ampersand and no question mark is added, so it becomes a
                    // query parameter only when the cell URL already has a query.
                    if (Parameter.IsAccount && !Guid.Empty.Equals(Parameter.AccountId))
                    {
                        url = url + "&Account=" + Parameter.AccountId;
                    }
                }

                // The Uri constructor rejects a combined string that is not a valid absolute URI.
                // The cell description travels with the URL to the web viewer.
                WebViewerNavigationParameter parameter = new WebViewerNavigationParameter(new Uri(url), cell.Description, true);

                _navigationService.NavigateToEntity("Report", parameter);
            }
        }

        /// <inheritdoc />
        public ICommand RefreshCommand { get; }

        private void HandleRefreshCommand()
        {
            // Reloads through the same path as initialization. Reports is cleared and refilled
            // only if the repository returns a list.
            GetData(true);
        }

        #endregion
    }
}
