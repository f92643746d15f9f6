/*
 * Loads request types from the repository, groups them by category in a popup, lets the user check
 * up to a set maximum, and filters them through a search box. Init supplies the preselected IDs
 * and the limit. OnInitialized then builds the groups into _fullList, which stays the master copy,
 * while RequestTypeList is what the view binds to. Search results reuse the same cell objects, so
 * a check made while filtering is kept. On close, every checked cell in _fullList is passed to
 * Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers.Collections;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xamarin.Forms;

namespace TorveDor.Request.ViewModels
{
	public class RequestTypeFilterBrowserViewModel : BasePopupViewModel, IRequestTypeFilterBrowserViewModel
	{
		/// <summary>
		/// Receives the checked request types when the popup closes; if it is left null, nothing is
		/// reported.
		/// </summary>
		public Action<List<RequestType>> Done;

		private List<GroupingCollection<SelectableRequestTypeCellModel>> _requestTypeList;
		public List<GroupingCollection<SelectableRequestTypeCellModel>> RequestTypeList
		{
			get
			{
				return _requestTypeList;
			}
			set
			{
				if (Equals(_requestTypeList, value)) return;

				_requestTypeList = value;
				RaisePropertyChanged(() => RequestTypeList);
			}
		}

		/// <summary>
		/// Every loaded group, untouched by searching; both the close handler and search read from
		/// here.
		/// </summary>
		private List<GroupingCollection<SelectableRequestTypeCellModel>> _fullList = new List<GroupingCollection<SelectableRequestTypeCellModel>>();
		/// <summary>
		/// IDs currently checked; its count is compared against _maxSelected before a tap may add
		/// another.
		/// </summary>
		private List<int> _selectedTypes = new List<int>();

		private readonly IRequestRepository _requestRepository;
		private SearchParameter _searchParameter;
		private SearchOverlayViewModel _searchOverlay;
		public SearchOverlayViewModel SearchOverlay
		{
			get
			{
				return _searchOverlay;
			}
			set
			{
				if (Equals(_searchOverlay, value)) return;

				_searchOverlay = value;
				RaisePropertyChanged(() => SearchOverlay);
			}
		}

		private bool _isViewLoading;
		public bool IsViewLoading
		{
			get
			{
				return _isViewLoading;
			}
			set
			{
				if (_isViewLoading == value) return;

				_isViewLoading = value;
				RaisePropertyChanged(() => IsViewLoading);
			}
		}

		public string DoneText { get { return Translator.Translate("31381", "Done"); } }


		public RequestTypeFilterBrowserViewModel(IRequestRepository requestRepository)
		{
			AnalyticsScreenName = "FilterRequestTypeBrowser";

			_requestRepository = requestRepository;

			SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName, true);
			SearchOverlay.ShowPermanent();
			SearchOverlay.SearchWhileTypeing = true;
			SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			GetData();
		}

		protected override void OnBeforeClose()
		{
			var list = new List<RequestType>();
			// Reads _fullList rather than RequestTypeList, so checked items hidden by an active
			// search are still returned.
			foreach (var requestTypeGrouping in _fullList)
			{
				foreach (var item in requestTypeGrouping)
				{
					if (item.IsChecked)
						list.Add(item.Item);
				}
			}

			if (Done != null)
				Done(list);

			base.OnBeforeClose();
		}

		public void Init(Filter filter, List<int> selectedTypes, int maxSelected)
		{
			SetTitle(filter.Caption);
			// The caller's list is kept by reference, so later taps add and remove IDs in that
			// same list. GetData reads it while building cells, so it must be set before loading
			// for preselection to show.
			_selectedTypes = selectedTypes;
			_maxSelected = maxSelected;
		}

		private int _maxSelected;
		public async void GetData()
		{
			IsViewLoading = true;

			// Cleared so that a repeated load does not append duplicate groups.
			_fullList.Clear();
			try
			{
				var requestTypeCategories = await _requestRepository.GetRequestTypeList(RequestTypeListMode.Normal);
				if (requestTypeCategories != null)
				{
					foreach (var category in requestTypeCategories)
					{
						// Categories without a description get no group, so their request types
						// are never offered.
						if (!string.IsNullOrEmpty(category.CategoryDescription))
						{
							var group = new GroupingCollection<SelectableRequestTypeCellModel>(category.CategoryDescription);
							foreach (var requestType in category.RequestTypes)
							{
								var cell = new SelectableRequestTypeCellModel(requestType);
								if (_selectedTypes.Contains(requestType.ID))
								{
									cell.IsChecked = true;
								}

								cell.CellTapped = async SelectableRequestTypeCellModel =>
								{
									if (cell.IsChecked)
									{
										cell.IsChecked = false;
										_selectedTypes.Remove(cell.Item.ID);
									}
									else
									{
										// With _maxSelected at 3 and three IDs already stored,
										// tapping an unchecked cell leaves it unchecked and shows
										// the translated "Max." text followed by 3.
										if (_selectedTypes.Count < _maxSelected)
										{
											cell.IsChecked = true;
											_selectedTypes.Add(cell.Item.ID);
										}
										else
										{
											await Utilities.ShowMessage(string.Format("{0} {1}", Translator.Translate("9675", "Max."), _maxSelected));
										}
									}
								};

								group.Add(cell);
							}
							_fullList.Add(group);
						}
					}
				}
			}
			catch (Exception ex)
			{ await Utilities.HandleException(ex); }

			// A new list gives the setter a different reference, so the change is raised. This
			// also runs after a failed load and shows whatever groups were built.
			RequestTypeList = new List<GroupingCollection<SelectableRequestTypeCellModel>>(_fullList);
			CheckNoDataFound(_fullList.Count, false);

			IsViewLoading = false;
			SearchOverlay?.SetBusy(false);
		}

		private void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
		{
			// An empty term restores all groups.
			if (e == null || string.IsNullOrEmpty(e.SearchTerm))
			{
				RequestTypeList = new List<GroupingCollection<SelectableRequestTypeCellModel>>(_fullList);
				CheckNoDataFound(_fullList.Count, false);
			}
			else
			{
				IsViewLoading = true;

				var resultGroup = new GroupingCollection<SelectableRequestTypeCellModel>(Translator.Translate("8788", "Search"));
				var resultList = new List<GroupingCollection<SelectableRequestTypeCellModel>>();
				resultList.Add(resultGroup);

				foreach (var group in _fullList)
				{
					foreach (var item in group)
					{
						// Case-insensitive substring match on either the description or the
						// request type text.
						if (item.Description.ToLowerInvariant().Contains(e.SearchTerm.ToLowerInvariant()) ||
							item.RequestType.ToLowerInvariant().Contains(e.SearchTerm.ToLowerInvariant()))
						{
							// A request type listed under several categories appears only once in
							// the single search group, matched by ID.
							if (!resultGroup.Any(l => l.Item.ID == item.Item.ID))
								resultGroup.Add(item);
						}
					}
				}

				if (resultGroup.Any())
				{
					RequestTypeList = new List<GroupingCollection<SelectableRequestTypeCellModel>>(resultList);
				}
				else
				{
					CheckNoDataFound(0, false);
				}
				SearchOverlay?.SetBusy(false);
				IsViewLoading = false;
			}
		}
	}

	public class RequestTypeListParameter
	{
		public RequestTypeListMode Mode { get; set; }
		public List<object> PrefillData { get; set; }
		public BaseViewModel BackTo { get; set; }
	}
}
