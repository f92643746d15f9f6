/*
 * Loads every question and answer of one survey header through the repository, groups them by
 * group description for a grouped list, and decides whether the signature button may be enabled.
 * GetData runs on first initialization, on pull-to-refresh, and whenever an ISurveyQAViewModel
 * sends the "updatesummary" message. Leaving the view or cancelling the loading cancels the
 * repository. Parameter must be set before initialization, because GetData, the tap handler and
 * the sign handler all read it. Tapping a question opens a single-question editor unless the
 * survey is read-only, and signing passes the header's account and project data to the sign card
 * screen.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using TorveDor.Survey.Controls.CellModels;
using TorveDor.Survey.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using TorveDor.Survey.Models;
using CyveTix.App.Models;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{

	public class SurveyAllQAViewModel : BaseViewModel, ISurveyAllQAViewModel
	{
		private readonly INavigationService _navigationService;
		private readonly ISurveyRepository _surveyRepository;

		public SurveyAllQAViewModel(INavigationService navigationService, ISurveyRepository surveyRepository)
		{
			_navigationService = navigationService;
			_surveyRepository = surveyRepository;

			SurveyAllQAList = new ObservableRangeCollection<GroupingCollection<SurveyAllQACellModel>>();
			AnalyticsScreenName = "SurveyAllQAList";

			Titlebar = new TitlebarViewModel(Translator.Translate("294914", "Questions/Answers"), false, false);
			RefreshCommand = new Command(HandleRefreshCommand);
			// Any QA screen that publishes "updatesummary" triggers a clearing reload, so edits
			// made there show up in this list.
			MessagingCenter.Instance.Subscribe<ISurveyQAViewModel>(this, "updatesummary", (sender) =>
			{
				GetData(true);
			});
		}

		#region payload

		public event EventHandler<EntityResult> EntityHandled;

		#endregion

		#region lifecycle

		protected override void OnInitialized()
		{
			base.OnInitialized();
			GetData(false);
		}

		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			base.OnViewIsDisappearing(sender, e);
			_surveyRepository.Cancel();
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

		#region data

		private AllQAParameter _parameter;

		public AllQAParameter Parameter
		{
			get => _parameter;
			set => SetProperty(ref _parameter, value);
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

		private ObservableRangeCollection<GroupingCollection<SurveyAllQACellModel>> _surveyAllQAList;

		public ObservableRangeCollection<GroupingCollection<SurveyAllQACellModel>> SurveyAllQAList
		{
			get => _surveyAllQAList;
			set => SetProperty(ref _surveyAllQAList, value);
		}

		public Stream MandatoryIcon
		{
			get
			{
				return SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.CircleAsterisk);
			}
		}


		#endregion

		#region buttons


		public string SignCaption
		{
			get { return Translator.Translate("5395", "Signature"); }
		}

		private bool _isSignButtonEnabled;

		public bool IsSignButtonEnabled
		{
			get => _isSignButtonEnabled;
			set => SetProperty(ref _isSignButtonEnabled, value);
		}

		private bool _showMessage;

		public bool ShowMessage
		{
			get => _showMessage;
			set => SetProperty(ref _showMessage, value);
		}

		private string _message;

		public string Message
		{
			get => _message;
			set => SetProperty(ref _message, value);
		}

		#endregion

		

		public ICommand ItemTappedCommand => new Command<SurveyAllQACellModel>(HandleItemTapped);

		/// <summary>
		/// Parameter must be non-null, and a read-only survey ignores taps. IsSingleMode asks the
		/// QA screen to show only the tapped question of this header.
		/// </summary>
		private void HandleItemTapped(SurveyAllQACellModel item)
		{
			// if question is readonly, do not navigate
			if (Parameter.IsReadOnly == false)
			{
				var param = new QAViewParameter()
				{
					SurveyHeaderID = item.SurveyAllQAItem.SurveyHeaderID,
					Question = item.SurveyAllQAItem.Question,
					IsSingleMode = true
				};

				_navigationService.NavigateTo<ISurveyQAViewModel>(param, null);
			}

		}

		public ICommand SignCommand => new Command(HandleSignCommand);

		private void HandleSignCommand()
		{

			AnalyticsCore.SendEvent(AnalyticsScreenName, "SignTapped");

			// A null AccountName becomes an empty string, the email list and contact name start
			// empty, and the numeric HeaderID is passed as text.
			var parameters = new SignCardParameter
			{
				AccountName = Parameter.AccountName == null ? "" : Parameter.AccountName,
				EmailAddresses = new List<string>(),
				AccountContactName = "",
				SurveyHeaderID = Parameter.HeaderID.ToString(),
				SurveyTypeEnterHours = Parameter.SurveyTypeEnterHours,
				ProjectNumber = Parameter.ProjectNumber,
				AccountID = Parameter.AccountID,
				RequestNumber = Parameter.RequestNumber
			};

			_navigationService.NavigateTo<ISignCardViewModel>(parameters);

		}

		public ICommand RefreshCommand { get; }

		private void HandleRefreshCommand()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "Refresh");
			GetData(true);
		}



		/// <summary>
		/// Because this is async void, callers don't wait for it and exceptions are handled inside.
		/// Whatever happens in the try, the no-data check and the resetting of both busy flags run
		/// afterwards, so the spinner always stops.
		/// </summary>
		private async void GetData(bool refreshing)
		{
			try
			{
				if (refreshing)
				{
					IsRefreshing = true;
					// Only a refresh clears the list first. The initial load starts from the empty
					// collection created in the constructor.
					SurveyAllQAList.Clear();
				}
				else
				{
					IsLoading = true; 
				}

				var templist = new List<GroupingCollection<SurveyAllQACellModel>>();
								
				var tmpList_Questions = await _surveyRepository.GetSurveyAllQA((Parameter.HeaderID));

				//Check if signaturecontrols should be available:
				IsSignButtonEnabled = false;
				// Set when any active question lacks a mandatory answer, remark or attachment. A
				// single miss is enough to block signing.
				bool NeedExtraInfo = false;
				if (tmpList_Questions != null)
				{
					foreach (var question in tmpList_Questions)
					{
                        // Inactive questions are neither checked nor shown.
                        if (question.QuestionInActive == true) { continue; }

						if (question.AnswerMandatory && question.IsAnswered == false)
						{
							NeedExtraInfo = true;
						}
						if (question.AnswerMandatoryRemark && string.IsNullOrWhiteSpace(question.AnswerAdditionalRemark))
						{
							NeedExtraInfo = true;
						}
                        if (question.AnswerMandatoryAttachment)
                        {
                            if (string.IsNullOrWhiteSpace(question.AnswerAttachmentsID.ToString()))
                            {
                                NeedExtraInfo = true;
                            }
                        }

                        // Groups are matched by their description text, so two groups with the
                        // same description merge into one.
                        var currentGroup = templist.Where(e => e.GroupHeader.Equals(question.SurveyGroupDescription)).FirstOrDefault();
					    if (currentGroup == null)
					    { // Find the group (in case of concurrent calls to this method)
						    // If the group already exists in the displayed list, the question is
						    // added straight to it and no new group is queued.
						    currentGroup = SurveyAllQAList.Where(e => e.GroupHeader.Equals(question.SurveyGroupDescription)).FirstOrDefault();
					    }
                        if (currentGroup == null)
						{ // Create new group
							currentGroup = new GroupingCollection<SurveyAllQACellModel>(question.SurveyGroupDescription);
							templist.Add(currentGroup);
						}
						currentGroup.Add(new SurveyAllQACellModel(question));
					}
					// New groups are appended in first-seen order, and only after every question
					// has been sorted.
					foreach (var item in templist)
					{
						SurveyAllQAList.Add(item);
					}

				}

				// Example: a writable survey with all mandatory fields filled gives true, while
				// one missing mandatory remark or a read-only survey gives false. If the
				// repository returned null, NeedExtraInfo stays false and only IsReadOnly decides.
				IsSignButtonEnabled = (!Parameter.IsReadOnly && (!NeedExtraInfo));

				ShowMessage = NeedExtraInfo;
				// The text is always set, but it is only visible while ShowMessage is true.
				Message = Translator.Translate("294944",
					"A mandatory question is unanswered or the mandatory remark and/or attachment is missing!");
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
			}


			CheckNoDataFound(SurveyAllQAList.Count);
			IsLoading = false;
			IsRefreshing = false;
		}
	}
}
