/*
 * Runs a popup flow for composing a social post. SelectedView switches among three child view
 * models: the compose page, an entity selector and a receiver selector. All three share one
 * SocialPostData instance. The children raise title, loading, tap and done events, and this class
 * turns them into view switches, title changes and IsLoading. Parameter has to be assigned before
 * the view appears, because OnInitialized passes it to the children and the first
 * OnViewIsAppearing prepares the compose page by Parameter.Type. Finishing receiver selection
 * validates and publishes the post through the repository, then sends a feed refresh message and
 * closes the popup.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Exceptions;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using TorveDor.Social.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Calvetro.Plugin.MediaHandler;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.App.Constants;

namespace TorveDor.Social.ViewModels
{
	public class NewSocialPostMainViewModel : BasePopupViewModel, INewSocialPostMainViewModel
	{
		#region private members
		private readonly IApplicationInfo _applicationInfo;
		private readonly ISocialRepository _socialRepository;
		private readonly INavigationService _navigationService;
		/// <summary>
		/// Makes the setup in OnViewIsAppearing run only on the first appearance, not each time the
		/// view reappears.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// One instance, handed by reference to every child view model, so receivers, text and
		/// attachments set on any page are seen by all of them and by HandleNewPostCommand.
		/// </summary>
		private readonly SocialPostData _postData;
		private readonly NewSocialPostViewModel _firstPage;
		private readonly NewSocialPostSelectReceiversViewModel _selectGroupsAndUsers;
		private readonly NewSocialPostSelectEntityViewModel _selectEntityViewModel;
		#endregion


		public event EventHandler PopupClosed;

		SocialPost _reshareMe;
		public SocialPost ReshareMe
		{
			get { return _reshareMe; }
			set
			{
				if (Equals(_reshareMe, value))
					return;

				_reshareMe = value;
				OnPropertyChanged();
			}
		}


		NewPostTempateSelector _templateSelector;
		public NewPostTempateSelector TemplateSelector
		{
			get { return _templateSelector; }
			set
			{
				if (Equals(_templateSelector, value))
					return;

				_templateSelector = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Explicit interface member that exposes the inherited _page without adding a public
		/// property.
		/// </summary>
		Page INewSocialPostMainViewModel.Page { get => _page; }

		CyveTix.App.Controls.BaseUserControl _selectedView;
		public CyveTix.App.Controls.BaseUserControl SelectedView
		{
			get { return _selectedView; }
			set
			{
				if (Equals(_selectedView, value))
					return;

				_selectedView = value;
				OnPropertyChanged();
			}
		}

		PostParameter _parameter;
		public PostParameter Parameter
		{
			get { return _parameter; }
			set
			{
				if (Equals(_parameter, value))
					return;

				_parameter = value;
				OnPropertyChanged();
			}
		}

		#region constructor
		public NewSocialPostMainViewModel(ISocialRepository socialRepository, INavigationService navigationService,IApplicationInfo applicationInfo)
		{
			AnalyticsScreenName = "NewSocialPost";
			
			_applicationInfo = applicationInfo;
			_socialRepository = socialRepository;
			_navigationService = navigationService;
			_postData = new SocialPostData();
			_postData.Receivers = new List<SocialReceiver>();

			//this will become the master page
			_firstPage = new NewSocialPostViewModel(socialRepository,applicationInfo);
			// Only the compose page's taps lead to the other pages. The receiver selector's title
			// is not wired here, so ShowReceiversTappedAsync sets that title itself.
			_firstPage.ShowReceiversTapped += ShowReceiversTappedAsync;
			_firstPage.AddEntityTapped += AddEntityTapped;
			_firstPage.SetTitle += SetTitleFromPage;

			_firstPage.PostData = _postData;

			//entity selector
			_selectEntityViewModel = new NewSocialPostSelectEntityViewModel(socialRepository, navigationService);
			_selectEntityViewModel.PostData = _postData;
			_selectEntityViewModel.Done += SelectEntityDone;
			_selectEntityViewModel.SetTitle += SetTitleFromPage;
			_selectEntityViewModel.SetLoading += SetLoading;

			//add receivers
			_selectGroupsAndUsers = new NewSocialPostSelectReceiversViewModel(socialRepository);
			_selectGroupsAndUsers.PostData = _postData;
			_selectGroupsAndUsers.Done += SelectGroupsAndUsersDone;
			_selectGroupsAndUsers.SetLoading += SetLoading;;

			TemplateSelector = new NewPostTempateSelector();
			_noDefaultClose = true;

			SelectedView = _firstPage;
			TitlebarHasShadow = false;
		}

		#endregion

		#region public methods
		/// <summary>
		///     Use this to set the title
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SetTitleFromPage(object sender, string e)
		{
			SetTitle(e);
		}

		/// <summary>
		///     New entiy has been selected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SelectEntityDone(object sender, AttachedObjectContainer e)
		{
			// Goes back to the compose page and replaces the attachment list with the one picked
			// entity. When Parameter.ProjectId is set, the project goes in at index 0, so picking
			// document D in project P gives [P, D]. _firstPage.SelectedEntity was read before that
			// insert and stays D.
			SelectedView = _firstPage;

			_postData.SelectedEntities = new List<AttachedObjectContainer> { e };

			_firstPage.SelectedEntity = _postData.SelectedEntities.FirstOrDefault();
		
			if (String.IsNullOrEmpty(Parameter.ProjectId) == false) //selected from current project, fill receivers with current values
            {
				// The receivers from Parameter overwrite the current ones only when Parameter
				// lists at least one.
				if (Parameter?.Receivers.Any() == true)
					_postData.Receivers = Parameter.Receivers;

				_postData.SelectedEntities.Insert(0, new AttachedObjectContainer
				{
					Title = Parameter.ProjectName,
					Identifier = Parameter.ProjectId,
					Type = SocialAttachmentType.project
				});
			}
			
			// The label shows the picked entity's title, not the project's.
			_firstPage.EntityNameLabel = _firstPage.SelectedEntity?.Title;
			_firstPage.IsTabBarVisible = false;

		}

		private void SetLoading(object sender, bool e)
		{
			IsLoading = e;
		}

		/// <summary>
		///     Receivers are set
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SelectGroupsAndUsersDone(object sender, string e)
		{

			// Finishing receiver selection is what starts publishing: the view returns to the
			// compose page, then HandleNewPostCommand validates and posts.
			SelectedView = _firstPage;

			HandleNewPostCommand();
		}


		/// <summary>
		///     add an entity to share
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void AddEntityTapped(object sender, EventArgs e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "AddEntity");

			// Acts only when the event comes from a NewSocialPostViewModel. The selector is loaded
			// for that page's SelectedEntityType while IsLoading covers the await.
			var s = sender as NewSocialPostViewModel;

			if (s != null)
			{
				IsLoading = true;
				SelectedView = _selectEntityViewModel;
				await _selectEntityViewModel.Prepare(s.SelectedEntityType);
				IsLoading = false;
			}
		}

		private async void ShowReceiversTappedAsync(object sender, EventArgs e)
		{
			// If the post text is still empty, copies it from the compose page. The selector stays
			// closed, with no message, while the first attachment is a photo, document or account
			// with no Identifier. HandleNewPostCommand reports those same cases as errors.
			var currentEntity = _postData?.SelectedEntities?.FirstOrDefault();
			if (string.IsNullOrEmpty(_postData.Text))
				_postData.Text = _firstPage.Content;

			if (currentEntity != null)
			{
				if (currentEntity.Type == SocialAttachmentType.photo && string.IsNullOrEmpty(currentEntity.Identifier))
					return;

				if (currentEntity.Type == SocialAttachmentType.document && string.IsNullOrEmpty(currentEntity.Identifier))
					return;

				if (currentEntity.Type == SocialAttachmentType.account && string.IsNullOrEmpty(currentEntity.Identifier))
					return;
			}


			IsLoading = true;

			SelectedView = _selectGroupsAndUsers;

			await _selectGroupsAndUsers.Prepare();

			// The title is set after Prepare finishes, so whatever Prepare does first is followed
			// by this title.
			SetTitle(Translator.Translate("34726", "Select recipients"));

			IsLoading = false;
		}

		/// <summary>
		///     A new post has ben added, close this viewmodel
		/// </summary>
		public event EventHandler DoneTapped;
		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Parameter is shared by reference with the compose page and the receiver selector.
			// The entity selector never gets it.
			_firstPage.Parameter = Parameter;
			_firstPage.IsNotUploading = true;
			_firstPage.Page = _page;
			_selectGroupsAndUsers.Parameter = Parameter;
		}

		/// <summary>
		/// Closing works like back navigation. On the compose page it leaves the flow: it closes
		/// all popups when shown as a flyout or on non-phone devices, and goes back on phones. On a
		/// child page it only returns to the compose page and restores the title, adding ProjectId
		/// when one is set. PopupClosed is raised in both cases.
		/// </summary>
		protected override void OnBeforeClose()
		{
			_firstPage.OnBeforeClose();
			base.OnBeforeClose();
			
			PopupClosed?.Invoke(this, null);
			
			if (SelectedView == _firstPage)
			{
				if (_isFlyout)
				{
					_navigationService.CloseAllPopups();
				}
				//mobile
				else if (Device.Idiom == TargetIdiom.Phone)
				{
					_navigationService.GoBack();
				}
				else
				{
					_navigationService.CloseAllPopups();
				}
			}
			else
			{
				SelectedView = _firstPage;
				if (string.IsNullOrEmpty(Parameter.ProjectId) == false)
				{
					SetTitle(Translator.Translate("42597", "Share an update") + ": " + Parameter.ProjectId);
				}
				else
				{
					SetTitle(Translator.Translate("42597", "Share an update"));
				}
			}
		}

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);

			// The sliding menu stays locked while this view is shown and is unlocked again in
			// OnViewIsDisappearing.
			SetSlidingMenuLocked(true);

			if (_isInitialized==false)
			{
				_isInitialized = true;
				_firstPage.Prepare();
				//handle previous state
				
				if (Parameter.Type == NewPostType.Camera)
				{
					AnalyticsCore.SendEvent(AnalyticsScreenName, "AddPicture");
					//we have image data
					if (Parameter.Data != null)
					{
						_firstPage.Parameter = Parameter;
					}//we can add a picture
                    else if (_firstPage.AddPictureIsVisible)
					{
						_firstPage.HandleAddImage();
					}
				}
				else if (Parameter.Type == NewPostType.Text)
				{
					_firstPage.SetFocusToText(fillName:false);
				}
				else if (Parameter.Type == NewPostType.Attachment)
				{
					_firstPage.HandleAddEntityCommand();
				}
				else if (Parameter.Type == NewPostType.Post)
				{
					_firstPage.PrepareReshare(ReshareMe);
				}

				// Unlike SelectEntityDone, this replaces the attachment list with only the
				// project. A project-scoped post therefore starts with the project attached and,
				// when given, Parameter's receivers.
				if (String.IsNullOrEmpty(Parameter.ProjectId) == false) //selected from current project, fill receivers with current values
				{					
					if (Parameter?.Receivers.Any() == true)
                    {
						_postData.Receivers = Parameter.Receivers;
					}				
					_postData.SelectedEntities = new List<AttachedObjectContainer>
					{
						new AttachedObjectContainer
						{
							Title = Parameter.ProjectName,
							Identifier = Parameter.ProjectId,
							Type = SocialAttachmentType.project
						}
					};
				}

			}
		}

		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
			// Cancelling the loading overlay is passed on to the repository as well.
			_socialRepository.Cancel();
		}

		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			base.OnViewIsDisappearing(sender, e);
			SetSlidingMenuLocked(false);
		}

		public void PreFillGroup(SocialGroup parameter)
		{
			_firstPage.PreFillGroup(parameter);
		}
		#endregion

		#region private methods

		/// <summary>
		/// Collects every validation problem into one message. A post needs at least one receiver.
		/// A first attachment of type photo, document or account needs an Identifier. With no
		/// attachment, the text must not be empty. For example, no receivers plus empty text and no
		/// attachment shows both lines in one dialog.
		/// </summary>
		private async void HandleNewPostCommand()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "AddNewPostTextOnly");
			
			// Null content becomes an empty string, so the Length check below cannot fail on null.
			_postData.Text = _firstPage.Content ?? string.Empty;
			
			var error = string.Empty;

			#region verify recipients
			if (_postData.Receivers.Count == 0)
                error += Translator.TranslateToDo("\nDo enter at least one recipient");
			#endregion

			#region verify attachtment

			var currentEntity = _postData?.SelectedEntities?.FirstOrDefault();

			if (currentEntity != null)
			{
				if (currentEntity.Type == SocialAttachmentType.photo && string.IsNullOrEmpty(currentEntity.Identifier))
					error += Translator.TranslateToDo("\nAdd a photo please");
				else if (currentEntity.Type == SocialAttachmentType.document && string.IsNullOrEmpty(currentEntity.Identifier))
					error += Translator.TranslateToDo("\nAdd a document please");
				else if (currentEntity.Type == SocialAttachmentType.account && string.IsNullOrEmpty(currentEntity.Identifier))
					error += Translator.TranslateToDo("\nAdd an account please");
			}
			else
			{
				// Only reached when there is no attachment, so a post with an attachment may have
				// empty text.
				if(_postData.Text.Length == 0)
                    error += Translator.TranslateToDo("\nAdd a message please");
			}
			#endregion

			if (string.IsNullOrWhiteSpace(error) == false)
			{
				await Utilities.ShowMessage(Translator.Translate("4467", "Error"), error);
				return;
			}

            // IsLoading also blocks re-entry: a second call while a post is being sent does
            // nothing.
            if (IsLoading == false)
			{
				IsLoading = true;

				// A null Guid? turns into an empty string through ToString when it is passed
				// below.
				Guid? identity = _applicationInfo.UserInfo.SocialIdentity;

				var identifiers = new List<SocialIdentifiers>();

				try
				{
					// Everyone receivers are sent with code "3" and groups with "2". All other
					// receivers get "1": from server version 262 their ResId is used directly, and
					// on older servers one GetIdentity call per receiver looks the identity up
					// first.
					foreach (var receiver in _postData.Receivers)
					{
						if (receiver.Type == SocialReceiverType.everyone)
						{
							identifiers.Add(new SocialIdentifiers(receiver.SocialIdentifier, "3"));
						}
						else if (receiver.Type == SocialReceiverType.group)
						{
							identifiers.Add(new SocialIdentifiers(receiver.SocialIdentifier, "2"));
						}
						else if (_applicationInfo.ServerInfo.ServerVersion >= 262)
						{
							identifiers.Add(new SocialIdentifiers(receiver.ResId.ToString(), "1"));
						}
						else
						{
							//the user doesn't have a SocialIndentifier defined
							var identity2 = await _socialRepository.GetIdentity(receiver.ResId);
							identifiers.Add(new SocialIdentifiers(identity2.ToString(), "1"));
						}
					}

					var socialPostCreated = await _socialRepository.PostSocialUpdate(identifiers, _postData.Text,
						identity.ToString(), _postData.SelectedEntities?.ToList(),ReshareMe);

					// A returned post with no Identifier counts as a failure: the error is shown
					// and the popup stays open.
					if (socialPostCreated.Identifier == null)
					{
						AnalyticsCore.SendEvent(AnalyticsScreenName, "New Post Error");
						await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.TranslateToDo("Oops that didn't quite work"));
						IsLoading = false;
						return;
					}

					AnalyticsCore.SendEvent(AnalyticsScreenName, "New Post Added");
				}
				catch (CalvetroAuthenticationException ex)
				{
					await Utilities.HandleAuthenticationException(ex);
					IsLoading = false;
					return;
				}
				catch(Exception ex)
				{
					await Utilities.HandleException(ex);
					AnalyticsCore.SendEvent(AnalyticsScreenName, "New Post Error");
					IsLoading = false;
					return;
				}
				// Once an exception has been handled, the popup stays open so the user can try
				// again.
				IsLoading = false;
				// On success DoneTapped fires, the feed refresh message is sent with this as
				// sender, and then the popup closes.
				DoneTapped?.Invoke(this, null);
				MessagingCenter.Instance.Send<BasePopupViewModel>(this, "FeedRefresh");
				Close(true);
            }
		}

		public class PageDefinition
		{
			public string Title { get; set; }
			public int PageNumber { get; set; }
		}

		#endregion

	    public void UploadImageFromStream (Stream stream)
	    {
		    // Passes the stream on to the compose page, which does the upload.
		    _firstPage?.UploadImageFromStream(stream);
	    }
	}
}
