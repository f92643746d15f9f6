/*
 * Shows the user's social groups as a list of cells, split into a "My" segment for subscribed
 * groups and an "All" segment for available groups, and lets the user open, join or leave a group.
 * OnInitialized reads the user's social identity, picks the starting segment and calls
 * RefreshData. Segment changes, pull-to-refresh and a pending "GroupRefresh" message all lead to
 * RefreshData, which fetches the list for the selected segment and passes it to BuildCells. Taps
 * on a cell go to Cell_ItemTapped to open the group, or to Cell_ActionTapped to join or leave it.
 * Repository work is cancelled when the view disappears or loading is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.CellModels;
using TorveDor.Social.Repositories;
using Xamarin.Forms;
using CoreHelpers = CyveTix.Helpers;

namespace TorveDor.Social.ViewModels
{
	public class GroupsListViewModel :
		BaseViewModel,
		IGroupsListViewModel
	{
		#region Enums

		/// <summary>
		/// The values, cast to int, are the segment identifiers, so RefreshData compares
		/// Segments.GetSelectedIdentifier() against them.
		/// </summary>
		private enum GroupTab
		{
			My,
			All,
		}

		#endregion

		#region Fields

		/// <summary>
		/// Set by the "GroupRefresh" message and read in OnViewIsAppearing; no code here resets it,
		/// so once it is set every later appearance reloads.
		/// </summary>
		private bool _needsRefresh;
		private readonly ISocialRepository _repository;
		private readonly INavigationService _navigationService;
		private readonly IApplicationInfo _applicationInfo;
		/// <summary>
		/// Stays Guid.Empty when UserInfo has no identity or reading it throws; in that case
		/// OnInitialized leaves tabs disabled and shows the no-data message.
		/// </summary>
		private Guid _socialIdentity;
		private ObservableCollection<GroupCellModel> _groups;
		private bool _isRefreshing;
		private bool _isTabEnabled;
		private TitlebarViewModel _titlebar;
		private SegmentedBarViewModel _segments;
		
		#endregion

		#region Commands

		public ICommand TapCommand { get; }

		public ICommand RefreshCommand { get; }

		#endregion

		#region Constructors

		public GroupsListViewModel(
			ISocialRepository repository,
			INavigationService navigationService,
			IApplicationInfo applicationInfo)
		{
			AnalyticsScreenName = "GroupList";

			_applicationInfo = applicationInfo;
			_repository = repository;
			_navigationService = navigationService;

			RefreshCommand = new Command(HandleRefreshCommand);

			// Any BaseViewModel can send "GroupRefresh". The handler only marks the list stale, so
			// the reload waits until the view next appears; the subscription is removed in
			// OnViewDestroyed.
			MessagingCenter.Subscribe<BaseViewModel>(
				this,
				"GroupRefresh",
				(sender) =>
				{
					_needsRefresh = true;
				});

			Titlebar = new TitlebarViewModel(Translator.Translate("6193", "Groups"), true, true);


			// Selecting a segment raises SelectionChanged, which reloads the list for the new
			// segment.
			Segments = new SegmentedBarViewModel();
			Segments.AddSegment((int)GroupTab.My, Translator.Translate("214", "My"));
			Segments.AddSegment((int)GroupTab.All, Translator.Translate("5614", "All"));
			Segments.SelectionChanged += Segments_SelectionChanged;

			

			AnalyticsScreenName = "GroupList";
		}

		/// <summary>
		/// Reloads with the full loading indicator rather than the pull spinner; the int argument
		/// is not used, because RefreshData reads the selection from Segments itself.
		/// </summary>
		private void Segments_SelectionChanged(object sender, int e)
		{
			CoreHelpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "ChangedGroup");
			RefreshData(false);

		}

		private void HandleRefreshCommand(object obj)
		{
			RefreshData(true);
		}

		#endregion

		#region Properties

		public ObservableCollection<GroupCellModel> Groups
		{
			get => _groups;
			set => SetProperty(ref _groups, value);
		}

		public bool IsRefreshing
		{
			get => _isRefreshing;
			set => SetProperty(ref _isRefreshing, value);
		}

		public bool IsTabEnabled
		{
			get => _isTabEnabled;
			set => SetProperty(ref _isTabEnabled, value);
		}

		public TitlebarViewModel Titlebar
		{
			get => _titlebar;
			set => SetProperty(ref _titlebar, value);
		}
		public SegmentedBarViewModel Segments
		{
			get => _segments;
			set => SetProperty(ref _segments, value);
		}


		#endregion

		#region Override

		/// <summary>
		/// IsTabEnabled is false until a non-empty social identity is found; any exception while
		/// reading it is swallowed and leaves the identity empty.
		/// </summary>
		protected override async void OnInitialized()
		{
			base.OnInitialized();
			IsTabEnabled = false;
			try
			{
				_socialIdentity = _applicationInfo.UserInfo.SocialIdentity ?? Guid.Empty;
			}
			catch (Exception)
			{
			}

			if (_socialIdentity != Guid.Empty)
			{
				IsTabEnabled = true;
				try
				{
					// With no subscribed groups the "All" tab is opened and its available
					// groups are fetched by RefreshData.
					var currentGroups = await _repository.GetSubscribedGroupsForUser();
					if (currentGroups == null || currentGroups.Count == 0)
					{
						Segments?.SelectSegment((int) GroupTab.All);
						// No list is passed, so RefreshData fetches "All", since the "All"
						// segment was just selected.
						RefreshData(false);
					}
					else
					{
						Segments?.SelectSegment((int) GroupTab.My);
						RefreshData(false);
					}
				}
				catch (CalvetroAuthenticationException ex)
				{
					await Utilities.HandleException(ex);
				}
				catch (Exception ex)
				{
					await Utilities.HandleException(ex);
				}
			}
			else
			{
				// With no identity nothing is fetched; a count of 0 makes CheckNoDataFound show
				// the error text instead of an empty list.
				IsLoading = false;
				CheckNoDataFound(0, Translator.TranslateToDo("Social collaboration is not working at the moment. Please report this to your administrator."));
			}
		}

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);
			if (_needsRefresh)
			{
				RefreshData(true);
			}

		}

		/// <summary>
		/// Asks the repository to cancel its work so requests started for this screen don't go on
		/// after it is hidden.
		/// </summary>
		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			base.OnViewIsDisappearing(sender, e);
			_repository.Cancel();
		}

		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
			_repository.Cancel();
		}

		public override void OnViewDestroyed()
		{
			base.OnViewDestroyed();
			MessagingCenter.Unsubscribe<BaseViewModel>(this, "GroupRefresh");
		}

		#endregion

		#region Methods

		/// <summary>
		/// When groupData is passed, fetching is skipped and the cells are built straight away.
		/// isRefreshing picks the indicator: true sets IsRefreshing (pull spinner), false sets
		/// IsLoading. If a fetch throws, groupData stays null, so BuildCells shows an empty list,
		/// and both indicators are cleared at the end either way.
		/// </summary>
		private async void RefreshData(bool isRefreshing, List<Models.SocialGroup> groupData = null)
		{
			// Make sure we don't load twice
			if (groupData == null)
			{
				if (isRefreshing)
				{
					IsRefreshing = true;
				}
				else
				{
					IsLoading = true;
				}

				try
				{

					// If Segments is null the comparison is false, so the "All" groups are
					// fetched.
					if (Segments?.GetSelectedIdentifier() == (int)GroupTab.My)
					{
						groupData = await _repository.GetSubscribedGroupsForUser(); 
					}
					else
					{
						groupData = await _repository.GetAvailableGroupsForUser();
					}
				}
				catch (CalvetroAuthenticationException ex)
				{
					await Utilities.HandleException(ex);
				}
				catch (Exception ex)
				{
					await Utilities.HandleException(ex);
				}
				
			}
			BuildCells(groupData);

			// Hide the loading message first
			IsLoading = false;
			IsRefreshing = false;
		}

		/// <summary>
		/// Replaces Groups with a new collection on every call and wires each cell's tap events to
		/// this view model; a null or empty list gives Count 0, so CheckNoDataFound shows its
		/// no-data state.
		/// </summary>
		private void BuildCells(List<Models.SocialGroup> groupData)
		{
			Groups = new ObservableCollection<GroupCellModel>();
			if (groupData != null)
			{
				foreach (var group in groupData)
				{
					var cell = new GroupCellModel(group);
					cell.ActionTapped += Cell_ActionTapped;
					cell.ItemTapped += Cell_ItemTapped;

					Groups.Add(cell);
				}
			}
			
			CheckNoDataFound(Groups.Count, "");
		}

		private async void Cell_ItemTapped(object sender, Models.SocialGroup e)
		{
			var cell = sender as GroupCellModel;
			// _itemTapped blocks a second navigation while one is still awaiting NavigateTo, and
			// taps on a cell whose join or leave is in progress are ignored.
			if (!_itemTapped && cell != null)
			{
				if (cell.IsDoingAction)
				{
					return;
				}
				_itemTapped = true;
				// handle tapping on group -> open group card
				await _navigationService.NavigateTo<IGroupCardViewModel>(
					e,
					null);
				_itemTapped = false;

			}
		}

		/// <summary>
		/// Reads the social identity again on each tap instead of using _socialIdentity. Join and
		/// leave send both GUIDs as strings, and UserIsMember changes only when the call succeeds.
		/// Authentication failures go to HandleAuthenticationException; other failures show an
		/// error and send an analytics event. Rebuild runs after either outcome.
		/// </summary>
		private async void Cell_ActionTapped(object sender, GroupCellModel.GroupAction e)
		{

			var cell = sender as GroupCellModel;
			if (cell != null)
			{
				Guid groupId = cell.Group.Identifier;
				// A group without an identifier can't be joined or left, so the tap is ignored.
				if (groupId == Guid.Empty)
				{
					return;
				}
				Guid socialIndentifier = Guid.Empty;
				try
				{
					socialIndentifier = _applicationInfo.UserInfo.SocialIdentity ?? Guid.Empty;
				}
				catch (Exception ex)
				{
					await Utilities.HandleException(ex);
				}
				// Empty here means the identity was unset or reading it failed; the action stops
				// after logging the analytics event.
				if (socialIndentifier == Guid.Empty)
				{
					CoreHelpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "RetrieveSocialIdentityWithFailure");
					return;
				}

				var responseGroup = cell.Group;

				if (e == GroupCellModel.GroupAction.join)
				{
					CoreHelpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "JoinGroupTapped");
					try
					{
						await _repository.JoinGroup(groupId.ToString(), socialIndentifier.ToString());
						responseGroup.UserIsMember = true;
					}
					catch (CalvetroAuthenticationException ex)
					{
						await Utilities.HandleAuthenticationException(ex);
					}
					catch (Exception)
					{
						await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.TranslateToDo("Unable to join group"));
						CoreHelpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "UserJoinedGroupWithFailure");
					}
				}
				else if (e == GroupCellModel.GroupAction.leave)
				{
					CoreHelpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "LeaveGroupTapped");
					try
					{
						await _repository.LeaveGroup(groupId.ToString(), socialIndentifier.ToString());
						responseGroup.UserIsMember = false;
					}
					catch (CalvetroAuthenticationException ex)
					{
						await Utilities.HandleAuthenticationException(ex);
					}
					catch (Exception)
					{
						await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.TranslateToDo("Unable to Leave group"));
						CoreHelpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "UserLeftGroupWithFailure");
					}
				}

				// Redraws the cell from the group after either branch, so a failed join or leave
				// leaves the membership shown unchanged.
				cell.Rebuild(responseGroup);
			}
		}



		#endregion
	}
}
