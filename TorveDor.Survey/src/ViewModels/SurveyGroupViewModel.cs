/*
 * Shows the question groups of a survey code as a list and lets the user open one group's
 * questions, passing along its 1-based position and the total count. Each group's questions are
 * filled in from Parameter.PrefilledList by group code rather than loaded per group. When any cell
 * model sends "QuestionAnswered", the list is only flagged as stale, and it reloads the next time
 * the view appears. GetNextGroup and GetPreviousGroup walk the same list order to give the
 * neighbouring group with its position, or null at either end.
 */
using TorveDor.Survey.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Interfaces;
using System.Collections.Generic;
using TorveDor.Survey.Controls.Cells;
using TorveDor.Survey.Controls.Cells.CellModels;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
	
	public class GroupViewParameter
	{
		public string SurveyCode { get; set; }
		public string SurveyHeaderID { get; set; }
		public List<SurveyQuestion> PrefilledList { get; set; }
	} 

	/// <summary>
	/// Group Parameter
	/// </summary>
	public class GroupParameter
	{
		/// <summary>
		/// Survey Group
		/// </summary>
		/// <value>The group.</value>
		public SurveyGroup Group { get; set; }
		/// <summary>
		/// Gets or sets the number of groups
		/// </summary>
		/// <value>The total groups.</value>
		public int TotalGroups { get; set; }
		/// <summary>
		/// Gets or sets the 'number' of the group
		/// </summary>
		/// <value>The current groups.</value>
		public int CurrentGroup { get; set; }
	}

	/// <summary>
	/// Survey group view model.
	/// </summary>
	public class SurveyGroupViewModel : BaseViewModel, ISurveyGroupViewModel
	{
				
		private readonly INavigationService _navigationService;
		private readonly ISurveyRepository _surveyRepository;
		/// <summary>
		/// Set by UpdateValues and consumed by OnViewIsAppearing, so answers given elsewhere cause
		/// one reload on return instead of one reload per answer.
		/// </summary>
		private bool _needsRefresh = false;

		public SurveyGroupViewModel(INavigationService navigationService, ISurveyRepository surveyRepository)
		{
			_navigationService = navigationService;
			_surveyRepository = surveyRepository;

			SurveyGroupList = new ObservableCollection<SurveyGroupCellModel>();
			AnalyticsScreenName = "SurveyGroupList";

			TapCommand = new Command<SurveyGroupCellModel>(HandleTapCommand);
			RefreshCommand = new Command(HandleRefreshCommand);

			Titlebar = new TitlebarViewModel(Translator.Translate("294910", "Question groups"), true, false);
			// Removing any earlier subscription of this instance first keeps it at a single
			// handler for "QuestionAnswered".
			MessagingCenter.Instance.Unsubscribe<BaseSurveyCellModel>(this, "QuestionAnswered");
			MessagingCenter.Instance.Subscribe<BaseSurveyCellModel>(this, "QuestionAnswered", UpdateValues);
		}

		private void UpdateValues(BaseSurveyCellModel obj)
		{
			_needsRefresh = true;
		}

		#region lifecycle
		protected override void OnInitialized()
		{
			base.OnInitialized();
			GetData(false);
		}

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);
			if (_needsRefresh)
			{
				// GetData is async void, so the flag is reset as soon as the reload starts, not
				// when it finishes.
				GetData(true);
				_needsRefresh = false;
			}
		}

		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			_surveyRepository.Cancel();
			base.OnViewIsDisappearing(sender, e);
		}

		/// <summary>
		/// Called when the loading is cancelled.
		/// </summary>
		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
			_surveyRepository.Cancel();
		}
		#endregion

		#region Titlebar

		private TitlebarViewModel _titlebar;

		public TitlebarViewModel Titlebar
		{
			get => _titlebar;
			set => SetProperty(ref _titlebar, value);
		}

		#endregion

		#region list

		private bool _refreshing;

		public bool IsRefreshing
		{
			get => _refreshing;
			set => SetProperty(ref _refreshing, value);
		}

		private ObservableCollection<SurveyGroupCellModel> _surveyGroupList;

		public ObservableCollection<SurveyGroupCellModel> SurveyGroupList
		{
			get => _surveyGroupList;
			set => SetProperty(ref _surveyGroupList, value);
		}

		#endregion

		#region Commands

		/// <summary>
		/// The tap command.
		/// </summary>
		/// <value>The tap command.</value>
		public ICommand TapCommand { get; }
		/// <summary>
		/// The next page command.
		/// </summary>
		/// <value>The next page command.</value>
		public ICommand NextPageCommand { get; }

		#endregion

		#region data

		private GroupViewParameter _parameter;
		/// <summary>
		/// This object holds the summary data for displaying the group
		/// </summary>
		/// <value>The parameter.</value>
		public GroupViewParameter Parameter
		{
			get => _parameter;
			set => SetProperty(ref _parameter, value);
		}

		#endregion

		/// <summary>
		/// Handles the tap on an item
		/// </summary>
		/// <param name="cell">Cell.</param>
		private async void HandleTapCommand(SurveyGroupCellModel cell)
		{

			// _itemTapped stays true while the navigation is awaited, so a second tap during that
			// time does nothing.
			if (cell != null &&
			    !_itemTapped) //no double tapped item
			{
				_itemTapped = true;

				AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
				try
				{
					var groupParameter = new QAViewParameter();
					groupParameter.SurveyGroupItem = new GroupParameter
					{
						Group = cell.SurveyGroupItem,
						CurrentGroup = SurveyGroupList.IndexOf(cell) + 1,
						TotalGroups = SurveyGroupList.Count
					};
					groupParameter.SurveyHeaderID = Parameter.SurveyHeaderID;
					groupParameter.Parent = this;
					groupParameter.PrefilledList = Parameter.PrefilledList;
					 
					await _navigationService.NavigateTo<ISurveyQAViewModel>(groupParameter, null);
				}
				catch
				{
				}

				// The catch above swallows every exception, so this line is always reached and
				// tapping is unlocked even after a failed navigation.
				_itemTapped = false; //Give user possibility to tap again
			}
		}

		#region refresh 

		public ICommand RefreshCommand { get; }

		private void HandleRefreshCommand()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "RefreshCommand");

			GetData(true);
		}
		#endregion

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <param name="refreshing">If set to <c>true</c> the list is cleared first.</param>
		private async void GetData(bool refreshing)
		{
			try
			{
				if (refreshing)
				{
					// A refresh clears the list first so the groups are not added twice.
					// IsRefreshing is not raised here and is only reset at the end.
					SurveyGroupList.Clear();
				}
				IsLoading = true;
				var groupList = await _surveyRepository.GetSurveyGroup(Parameter.SurveyCode);
				if (groupList != null)
				{
					foreach (var group in groupList)
					{
					    // Each group takes the prefilled questions whose SurveyGroupCode equals
					    // its GroupCode. A null PrefilledList or a null question code throws and
					    // lands in the catch, leaving only the groups added so far.
					    group.Questions = Parameter.PrefilledList.Where(q => q.SurveyGroupCode.Equals(group.GroupCode)).ToList();
 
						SurveyGroupList.Add(new SurveyGroupCellModel(group));
					}
				}
			}
			catch (System.Exception e)
			{
				await Utilities.HandleException(e);
			}

			// Runs after both success and failure, so loading always ends.
			CheckNoDataFound(SurveyGroupList.Count);
			IsLoading = false;
			IsRefreshing = false;
		}

		/// <summary>
		/// Example with four groups: a current group at index 1 returns the group at index 2 as
		/// CurrentGroup 3 of 4. A current group at index 3, or a code not in the list, returns
		/// null.
		/// </summary>
		public GroupParameter GetNextGroup(SurveyGroup currentGroup)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "SurveyGroups_NextGroup");
			var returnObject = new GroupParameter();

			var tmpGroup = SurveyGroupList.FirstOrDefault(g => g.GroupCode.Equals(currentGroup.GroupCode));
			if (tmpGroup != null)
			{
				var curPos = SurveyGroupList.IndexOf(tmpGroup);
				if (curPos < SurveyGroupList.Count - 1)
				{
					returnObject.TotalGroups = SurveyGroupList.Count;
					returnObject.CurrentGroup = (curPos + 2);
					returnObject.Group = SurveyGroupList[curPos + 1].SurveyGroupItem;
					return returnObject;
				}
			}

			return null;
		}

		/// <summary>
		/// Example with four groups: a current group at index 2 returns the group at index 1, whose
		/// 1-based number equals curPos, which is 2. Index 0 or an unknown code returns null.
		/// </summary>
		public GroupParameter GetPreviousGroup(SurveyGroup currentGroup)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "SurveyGroups_PreviousGroup");
			var returnObject = new GroupParameter();

			var tmpGroup = SurveyGroupList.FirstOrDefault(g => g.GroupCode.Equals(currentGroup.GroupCode));
			if (tmpGroup != null)
			{
				var curPos = SurveyGroupList.IndexOf(tmpGroup);
				if (curPos > 0)
				{
					returnObject.CurrentGroup = curPos;
					returnObject.TotalGroups = SurveyGroupList.Count;
					returnObject.Group = SurveyGroupList[curPos - 1].SurveyGroupItem;

					return returnObject;
				}
			}

			return null;
		}


	}
}
