/*
 * Lets the user pick one entity to attach, of the type chosen on the compose page. Prepare has to
 * run before the list is shown: it stores the type, raises SetTitle for account, document, item
 * and project, and loads recently viewed entities. A search from the overlay replaces the list
 * with results for the same type. Tapping a cell raises Done with its entity, and the back button
 * raises Done with null, so listeners must handle null. SetLoading is raised only around searches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Exceptions;
using TorveDor.Social.CellModels;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using TorveDor.Social.Views;
using Xamarin.Forms;

namespace TorveDor.Social.ViewModels
{
	public class NewSocialPostSelectEntityViewModel : BaseUserControl<NewSocialPostSelectEntityView>, INewSocialPostSelectEntityViewModel
	{
		#region private memebers
		private readonly ISocialRepository _socialRepository;
		private readonly INavigationService _navigationService;
		/// <summary>
		/// Only the Key is read here. It picks the entity kind for both the recent list and the
		/// search.
		/// </summary>
		private KeyValuePair<SocialAttachmentType, string> _selectedEntityType;
		#endregion

		#region Events

		public event EventHandler<AttachedObjectContainer> Done;

		public event EventHandler<string> SetTitle;

		public event EventHandler<bool> SetLoading;
		#endregion

		#region Private methods

		/// <summary>
		/// Clears the shown list before the await, so old results disappear while searching. A
		/// failed search is reported and leaves the list empty. The catch does not rethrow, so
		/// SetLoading and the overlay's busy flag are reset in every case.
		/// </summary>
		private async void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
		{
			SetLoading?.Invoke(this, true);
			AvailableEntities?.Clear();
			try
			{
				HandleEntities(await _socialRepository.SearchEntities(_selectedEntityType.Key, newSearchParameter.SearchTerm));
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
			}
			SetLoading?.Invoke(this, false);
			SearchOverlay?.SetBusy(false);
		}

		#endregion

		#region Public members
		public ICommand EntityTapCommand { get; }
		#endregion

		#region Public methods

		private void HandleEntityTapCommand(NewPostEntityCellModel cell)
		{
			// A null cell is ignored, so Done never carries null from a tap; only the back button
			// sends null.
			if (cell != null)
				Done?.Invoke(this, cell.Entity);
		}
		#endregion

		#region constructors
		public NewSocialPostSelectEntityViewModel(ISocialRepository socialRepository, INavigationService navigationService)
		{
			_socialRepository = socialRepository;
			_navigationService = navigationService;
			EntityTapCommand = new Command<NewPostEntityCellModel>(HandleEntityTapCommand);

			// The command is created before the button so the button can be bound to it.
			BackCommand = new Command(HandleBackCommand);
			BackButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.ArrowLeft), true, false)
			{
				Command = BackCommand
			};
			// Searches reach this view model only through SearchStarted, which is wired here.
			SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, "NewPostEntitySelection",false);
			SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
			SearchOverlay?.SetBusy(false);
		}
		#endregion

		#region SocialPost property

		SocialPostData _postData;
		public SocialPostData PostData
		{
			get { return _postData; }
			set
			{
				if (Equals(_postData, value))
					return;

				_postData = value;
				OnPropertyChanged();
			}
		}

		RoundButtonViewModel _backButton;

		public RoundButtonViewModel BackButton
		{
			get { return _backButton; }
			set
			{
				if (Equals(_backButton, value))
					return;

				_backButton = value;
				OnPropertyChanged();
			}
		}

		ICommand _backCommand;

		public ICommand BackCommand
		{
			get { return _backCommand; }
			set
			{
				if (Equals(_backCommand, value))
					return;

				_backCommand = value;
				OnPropertyChanged();
			}
		}

		ObservableCollection<NewPostEntityCellModel> _availableEntities;

		public ObservableCollection<NewPostEntityCellModel> AvailableEntities
		{
			get { return _availableEntities; }
			set
			{
				if (Equals(_availableEntities, value))
					return;

				_availableEntities = value;
				OnPropertyChanged();
			}
		}

		SearchOverlayViewModel _searchOverlay;

		public SearchOverlayViewModel SearchOverlay
		{
			get { return _searchOverlay; }
			private set
			{
				if (Equals(_searchOverlay, value))
					return;

				_searchOverlay = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region private methods
		private void HandleBackCommand()
		{
			Done?.Invoke(this, null);
		}
		#endregion

		#region public methods
		public async System.Threading.Tasks.Task<bool> Prepare(KeyValuePair<SocialAttachmentType, string> entityType)
		{
			SearchOverlay?.SetInMonitorTab(true);
			SearchOverlay?.SetBusy(false);
			// Clears the search text so an earlier search does not carry over to a new entity
			// type.
			SearchOverlay.SearchText = "";
			_selectedEntityType = entityType;
			if (_selectedEntityType.Key == SocialAttachmentType.account)
			{
				SetTitle?.Invoke(this, Translator.Translate("8", "Account"));
			}
			else if (_selectedEntityType.Key == SocialAttachmentType.document)
			{
				SetTitle?.Invoke(this, Translator.Translate("7226", "Document"));
			}
			else if (_selectedEntityType.Key == SocialAttachmentType.item)
			{
				SetTitle?.Invoke(this, Translator.Translate("9889", "Items"));
			}
			else if (_selectedEntityType.Key == SocialAttachmentType.project)
			{
				SetTitle?.Invoke(this, Translator.Translate("8657", "Project"));
			}
			// Authentication errors go to the shared handler. Any other exception is swallowed and
			// keeps the previous list. The method returns true in every case.
			try
			{
				HandleEntities(await _socialRepository.GetRecentlyViewedEntities(_selectedEntityType.Key));
			}
			catch (CalvetroAuthenticationException ex)
			{
				await Utilities.HandleAuthenticationException(ex);
			}
			catch (Exception) { }
			return true;
		}

		private void HandleEntities(System.Collections.Generic.List<AttachedObjectContainer> result)
		{
			// Assigns a new collection, which raises PropertyChanged, before it is filled. A null
			// result therefore gives an empty list instead of keeping old entries.
			AvailableEntities = new ObservableCollection<NewPostEntityCellModel>();
			if (result != null)
			{
				foreach (var entity in result)
				{
					AvailableEntities.Add(new NewPostEntityCellModel(entity));
				}
			}
		}
		#endregion
	}
}
