/*
 * Loads the members of one project into a bindable list and opens a member's card when one is
 * tapped. Parameter must be set before the base class calls OnInitialized, because its ProjectID
 * becomes both the title bar subtitle and the key for the member query. GetData empties the list,
 * awaits the repository, adds one cell per member, and then clears the loading and refreshing
 * flags whether the fetch succeeded or failed. Cancelling the load passes the cancel on to the
 * repository.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using TorveDor.Project.Controls.CellModels;
using TorveDor.Project.Models;
using TorveDor.Project.Repositories;
using Xamarin.Forms;

namespace TorveDor.Project.ViewModels
{
    /// <summary>
    /// The members of one project, opened from the project card's Members tile, which hands in
    /// the project number. Tapping a member opens that person's card.
    /// </summary>
    public class MemberListViewModel : BaseViewModel, IMemberListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IProjectRepository _projectRepository;

        public MemberListViewModel(INavigationService navigationService, IProjectRepository projectRepository)
        {
            _navigationService = navigationService;
            _projectRepository = projectRepository;
            AnalyticsScreenName = "ProjectMemberList";
            MemberList = new ObservableCollection<MemberListCellModel>();
            TapCommand = new Command<MemberListCellModel>(HandleTapCommand);
            // Refresh reruns the same load as the first display. GetData is async void, so the
            // command returns at once and IsRefreshing is cleared only when the load ends.
            RefreshCommand = new Command(() => GetData());
            Titlebar = new TitlebarViewModel(Translator.Translate("6171", "Members"), false, false);
        }

        /// <summary>
        /// When this is null, the subtitle and the member query both receive a null project ID.
        /// </summary>
        public MemberMonitorItem Parameter { get; set; }

        public TitlebarViewModel Titlebar { get; }

        public ObservableCollection<MemberListCellModel> MemberList { get; }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                // Skips the notification when the value is unchanged, so clearing an already false
                // flag in GetData raises nothing.
                if (_isRefreshing == value)
                {
                    return;
                }
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public ICommand TapCommand { get; }

        public ICommand RefreshCommand { get; }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            Titlebar.SetSubTitle(Parameter?.ProjectID);
            Titlebar.ShowHide(Device.Idiom == TargetIdiom.Phone, true);
            GetData();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _projectRepository.Cancel();
        }

        private void HandleTapCommand(MemberListCellModel cell)
        {
            if (cell == null)
            {
                return;
            }
            // The role text stored on the cell at load time tells analytics whether a project
            // manager or an ordinary member was tapped.
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped", cell.AnalyticsRoleDescription, 0);
            _navigationService.NavigateToEntity("Resource", cell.ResourceID);
        }

        private async void GetData()
        {
            try
            {
                // The list is cleared before the await, so it stays empty while the fetch runs and
                // a refresh never appends duplicates.
                MemberList.Clear();
                var members = await _projectRepository.GetMembers(Parameter?.ProjectID);
                if (members != null)
                {
                    foreach (var member in members)
                    {
                        MemberList.Add(new MemberListCellModel(member) { AnalyticsRoleDescription = member.IsProjectManager ? "ProjectManager" : "Member" });
                    }
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                // Authentication failures get their own handler, and every other exception goes to
                // the general one below. In both cases the code after the try still runs.
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // This runs after success and failure alike, so an empty or failed load shows the
            // no-data state and stops both spinners.
            CheckNoDataFound(MemberList.Count, "", false);
            IsLoading = false;
            IsRefreshing = false;
        }
    }
}
