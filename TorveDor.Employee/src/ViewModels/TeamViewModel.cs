/*
 * Shows a person's team grouped by role. An optional Manager group is built from Parameter's
 * manager fields, followed by a group of the members returned by the repository, labelled
 * Subordinates or Team. Parameter must be set before initialization, which starts the load, adds
 * the person's name as a subtitle when present and shows the title bar only on phones. Refresh
 * rebuilds the whole list, cancelling loading cancels the repository, and tapping a cell opens the
 * employee as a Resource.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using TorveDor.Employee.Controls;
using TorveDor.Employee.Controls.CellModels;
using TorveDor.Employee.Helpers;
using TorveDor.Employee.Models;
using TorveDor.Employee.Repositories;
using Xamarin.Forms;

namespace TorveDor.Employee.ViewModels
{
    public class TeamViewModel : BaseViewModel, ITeamViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IEmployeeRepository _employeeRepository;

        private bool _loadingOverlayIsVisible;
        public bool LoadingOverlayIsVisible
        {
            get => _loadingOverlayIsVisible;
            set
            {
                if (_loadingOverlayIsVisible == value)
                {
                    return;
                }

                _loadingOverlayIsVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Monitor item that describes the person. GetData reads ResourceId, ManagerId,
        /// SubordinateCount and the manager's name and job title from it, and OnInitialized reads
        /// the person's name from its Parameters.
        /// </summary>
        private TeamMonitorItem _parameter;
        public TeamMonitorItem Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }
                _parameter = value;
                OnPropertyChanged();
            }
        }

        private bool _refreshing;

        public bool IsRefreshing
        {
            get => _refreshing;
            set
            {
                if (_refreshing == value)
                {
                    return;
                }
                _refreshing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// List of groups, each GroupingCollection carrying its translated header and its cells.
        /// </summary>
        private ObservableCollection<GroupingCollection<EmployeeListCellModel>> _employeeList;

        public ObservableCollection<GroupingCollection<EmployeeListCellModel>> EmployeeList
        {
            get => _employeeList;
            set
            {
                if (Equals(_employeeList, value))
                {
                    return;
                }
                _employeeList = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titleBar;

        public TitlebarViewModel Titlebar
        {
            get => _titleBar;
            set
            {
                if (Equals(_titleBar, value))
                {
                    return;
                }
                _titleBar = value;
                OnPropertyChanged();
            }
        }


        public TeamViewModel(INavigationService navigationService, IEmployeeRepository employeeRepository)
        {
            _navigationService = navigationService;
            _employeeRepository = employeeRepository;
            EmployeeList = new ObservableCollection<GroupingCollection<EmployeeListCellModel>>();
            AnalyticsScreenName = "EmployeeTeamList";

            TapCommand = new Command<EmployeeListCellModel>(HandleTapCommand);
            RefreshCommand = new Command(HandleRefreshCommand);

            Titlebar = new TitlebarViewModel(Translator.Translate("37846", "Team"), false, false);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // GetData runs synchronously up to its first await, so the list is cleared and the
            // overlay is shown before the subtitle is set. Parameter is read without a null check
            // here and in GetData.
            GetData(false, false);
            if (Parameter.Parameters.ContainsKey(MonitorParameters.PersonName))
            {
                Titlebar.SetSubTitle(Parameter.Parameters[MonitorParameters.PersonName].ToString());
            }
            Titlebar?.ShowHide(Device.Idiom == TargetIdiom.Phone, true);
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _employeeRepository.Cancel();
        }

        public ICommand TapCommand { get; }

        private void HandleTapCommand(EmployeeListCellModel cell)
        {
            if (cell == null)
            {
                return;
            }

            if (_itemTapped)
            {
                return;
            }

            _itemTapped = true;
            // The role description set in GetData tells the analytics event whether the tapped
            // person was the manager, a subordinate or a team member.
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped", cell.AnalyticsRoleDescription, 0);
            _navigationService.NavigateToEntity("Resource", cell.Id);
            
            _itemTapped = false;
        }

        public ICommand RefreshCommand { get; }

        private void HandleRefreshCommand()
        {
            GetData(true, false);
        }


        /// <summary>
        /// Clears the list, then rebuilds it from Parameter and from one GetTeam call, with the
        /// overlay shown for the duration.
        /// </summary>
        private async void GetData(bool refreshing, bool isNext)
        {
            try
            {
                LoadingOverlayIsVisible = true;
                EmployeeList.Clear();

                // Chooses whose team is fetched: the person's own when they have subordinates or
                // no manager, otherwise the manager's. For example, SubordinateCount 0 with
                // ManagerId 7 fetches GetTeam(7), while SubordinateCount 3 fetches
                // GetTeam(ResourceId).
                var teamMembers = await _employeeRepository.GetTeam(Parameter.SubordinateCount > 0 || !Parameter.ManagerId.HasValue ? Parameter.ResourceId : Parameter.ManagerId.Value);
                // The manager row comes only from Parameter, not from the repository, and is
                // skipped when ManagerId is null or not above zero.
                if (Parameter.ManagerId.HasValue && Parameter.ManagerId > 0)
                {
                    var group = new GroupingCollection<EmployeeListCellModel>(Translator.Translate("29906", "Manager"));
                    group.Add(new EmployeeListCellModel(new Models.EmployeeListItem { Id = Parameter.ManagerId.Value, JobTitle = Parameter.ManagerJobTitle, Name = Parameter.ManagerFullName }) { AnalyticsRoleDescription = "Manager" });
                    EmployeeList.Add(group);
                }
                if (teamMembers != null)
                {
                    // The header and each cell's analytics role follow the same test: a
                    // SubordinateCount above zero gives Subordinates, otherwise Team.
                    var group = new GroupingCollection<EmployeeListCellModel>(Parameter.SubordinateCount > 0 ? Translator.Translate("212", "Subordinates") : Translator.Translate("37846", "Team"));
                    foreach (var teamMember in teamMembers)
                    {
                        group.Add(new EmployeeListCellModel(teamMember) { AnalyticsRoleDescription = Parameter.SubordinateCount > 0 ? "Subordinate" : "TeamMember" });
                    }
                    EmployeeList.Add(group);
                }

            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // Runs after success or a handled failure. The count is of groups, not people, so a
            // manager group or an empty team group already counts as data.
            CheckNoDataFound(EmployeeList.Count, "", false);
            IsLoading = false;
            IsRefreshing = false;
            LoadingOverlayIsVisible = false;
        }
    }
}
