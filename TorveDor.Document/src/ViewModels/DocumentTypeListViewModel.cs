/*
 * Lists the document types available for a new document, grouped by category, with a search
 * overlay that filters them. GetData loads the types from the repository, sorts them by category
 * and then by type, builds the groups in _fullList, and copies them into the bound
 * DocumentTypeList. The search handler rebuilds DocumentTypeList from _fullList, so _fullList
 * stays the unfiltered source and must be filled before searching makes sense. Tapping a type
 * opens the edit screen with the parameter's prefill data and return target. Cancelling the load
 * also cancels the repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Interfaces;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Repositories;

namespace TorveDor.Document.ViewModels
{
    public class DocumentTypeListParameter
    {
        public BaseViewModel BackTo { get; set; }
        /// <summary>
        /// Starts as an empty list, so a parameter built without prefill data still passes a
        /// non-null list to the edit screen.
        /// </summary>
        public List<DocumentPrefillObject> PrefillData { get; set; } = new List<DocumentPrefillObject>();
    }

    public class DocumentTypeListViewModel : BaseViewModel, IDocumentTypeListViewModel
    {
        private readonly IDocumentRepository _documentRepository;
        private readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// The last search parameter received. It is only read to tell whether the current call is
        /// the first run.
        /// </summary>
        private SearchParameter _searchParameter;
        /// <summary>
        /// Every group as loaded. Searches never change it, so clearing the search term can restore
        /// the full list.
        /// </summary>
        private List<GroupingCollection<DocumentTypeCellModel>> _fullList;

        public DocumentTypeListViewModel(IDocumentRepository repository, INavigationService navigationService, IApplicationInfo appInfo)
        {
            AnalyticsScreenName = "DocumentTypeList";

            _applicationInfo = appInfo;
            _documentRepository = repository;
            _navigationService = navigationService;

            TapCommand = new Command<DocumentTypeCellModel>(HandleTapCommand);
            DocumentTypeList = new ObservableCollection<GroupingCollection<DocumentTypeCellModel>>();

            SearchCommand = new Command(HandleSearchCommand);
            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search))
            {
                Command = SearchCommand,
            };
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), analyticsScreenName: AnalyticsScreenName);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton(SearchButton.View);

            _fullList = new List<GroupingCollection<DocumentTypeCellModel>>();

            Titlebar = new TitlebarViewModel("");
            Titlebar.AddRightButton(SearchButton);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            Titlebar.Title = Translator.Translate("39573", "New document");

            GetData();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            // Also stops the repository request that is still running when the user cancels
            // loading.
            _documentRepository.Cancel();
        }

        #region SearchCommand
        public ICommand SearchCommand { get; }
        private void HandleSearchCommand()
        {
            SearchOverlay?.ShowHide();
        }

        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            // True only when there was no earlier search and the new parameter is null. In that
            // case the fresh collection assigned below is left without groups.
            var firstRun = _searchParameter == null && newSearchParameter == null;
            // A new collection is assigned rather than the old one cleared, so the view gets one
            // property change for the whole rebuild.
            DocumentTypeList = new ObservableCollection<GroupingCollection<DocumentTypeCellModel>>();

            _searchParameter = newSearchParameter;

            if (!firstRun)
            {
                // A null or empty term puts back every group from _fullList, as the same group
                // objects in load order.
                if (String.IsNullOrEmpty(newSearchParameter?.SearchTerm))
                {
                    foreach (var group in _fullList)
                    {
                        DocumentTypeList.Add(group);
                    }
                }
                else
                {
                    // All matches go into a single group headed by the translated search label.
                    // Matching is a case-insensitive substring test on Description or
                    // DocumentType, so the term "inv" matches a Description of "Invoice".
                    var grouping = new GroupingCollection<DocumentTypeCellModel>(Translator.Translate("8788", "Search"));
                    foreach (var group in _fullList)
                    {
                        foreach (var item in group)
                        {
                            if (item.Description.ToLowerInvariant().Contains(newSearchParameter.SearchTerm.ToLowerInvariant())
                                || item.DocumentType.ToLowerInvariant().Contains(newSearchParameter.SearchTerm.ToLowerInvariant()))
                            {
                                // Keeps only the first cell for each Item.Type, in category order,
                                // so a type found in several groups is listed once.
                                if (!grouping.Any(l => l.Item.Type == item.Item.Type))
                                    grouping.Add(item);
                            }
                        }
                    }

                    // When nothing matches, no group is added, so the list is empty instead of
                    // showing a header with no items.
                    if (grouping.Count > 0)
                        DocumentTypeList.Add(grouping);
                }
            }

            SearchOverlay?.SetBusy(false);
        }
        #endregion SearchCommand

        #region TapCommand
        public ICommand TapCommand { get; set; }
        private bool _itemTapped;

        /// <summary>
        /// Parameter must be set before a tap, because its PrefillData and BackTo are read without
        /// a null check. The navigation is awaited, and _itemTapped blocks further taps until it
        /// finishes, while IsDoingAction marks the tapped cell for that time.
        /// </summary>
        private async void HandleTapCommand(DocumentTypeCellModel cell)
        {
            if (cell == null)
                return;

            if (_itemTapped)
                return;

            _itemTapped = true;

            cell.IsDoingAction = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
            await _navigationService.NavigateTo<IDocumentEditViewModel>(new DocumentEditParameter
            {
                PrefillData = Parameter.PrefillData,
                DocumentType = cell.Item.Type,
                BackTo = Parameter.BackTo
            });
            cell.IsDoingAction = false;

            _itemTapped = false;
        }
        #endregion TapCommand

        private DocumentTypeListParameter _parameter;
        public DocumentTypeListParameter Parameter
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

        private IconLabelButtonViewModel _searchButton;
        public IconLabelButtonViewModel SearchButton
        {
            get { return _searchButton; }
            set
            {
                if (Equals(_searchButton, value))
                    return;

                _searchButton = value;
                OnPropertyChanged();
            }
        }

        private SearchOverlayViewModel _searchOverlay;
        public SearchOverlayViewModel SearchOverlay
        {
            get { return _searchOverlay; }
            set
            {
                if (Equals(_searchOverlay, value))
                    return;

                _searchOverlay = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<GroupingCollection<DocumentTypeCellModel>> _documentTypeList;
        public ObservableCollection<GroupingCollection<DocumentTypeCellModel>> DocumentTypeList
        {
            get { return _documentTypeList; }
            set
            {
                if (Equals(_documentTypeList, value))
                    return;

                _documentTypeList = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get { return _titlebar; }
            set
            {
                if (Equals(_titlebar, value))
                    return;

                _titlebar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both lists are cleared first, so calling this again reloads the data instead of adding
        /// duplicate groups.
        /// </summary>
        public async void GetData()
        {
            try
            {
                IsLoading = true;

                _fullList.Clear();
                DocumentTypeList.Clear();

                var list = await _documentRepository.GetDocumentTypeList();

                if (list != null)
                {
                    // Sorting by category puts each category's types next to each other and
                    // creates the groups in header order. For example, (B, Sales), (A, Purchase),
                    // (C, Sales) gives Purchase [A] and then Sales [B, C].
                    foreach (var documentType in list.OrderBy(g => g.CategoryDescription).ThenBy(i => i.Type))
                    {
                        // Because of that sort, a matching group, when one exists, is always the
                        // one added most recently.
                        var grouping = _fullList.FirstOrDefault(g => g.GroupHeader.Equals(documentType.CategoryDescription));
                        if (grouping == null)
                        {
                            grouping = new GroupingCollection<DocumentTypeCellModel>(documentType.CategoryDescription);
                            _fullList.Add(grouping);
                        }

                        grouping.Add(new DocumentTypeCellModel(documentType));
                    }
                }
                // Groups are copied only after they are complete. If the repository returned null,
                // nothing is copied and the list stays empty.
                foreach (var fullGroup in _fullList)
                {
                    DocumentTypeList.Add(fullGroup);
                }
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
            // Reached after both success and a handled exception, so the loading indicator and the
            // overlay's busy state are always cleared.
            IsLoading = false;
            SearchOverlay?.SetBusy(false);
        }
    }
}
