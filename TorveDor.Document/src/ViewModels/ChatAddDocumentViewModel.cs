/*
 * A chat popup lets the user pick a document and reports the picked one through EntityHandled.
 * When the popup initializes, it loads recent documents. When the search overlay raises
 * SearchStarted, the handler stores the search parameter and reloads through the same GetData
 * path, which switches to a repository search whenever that parameter carries a non-empty term.
 * Each loaded item becomes a cell whose Tapped event goes to Cell_Tapped. Cell_Tapped raises
 * EntityHandled with the cell's id as a string and the DocumentOrActivity attachment type.
 */
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Repositories;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using System;
using System.Collections.Generic;
using CyveTix.Helpers;
using CyveTix.Exceptions;
using System.Collections.ObjectModel;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;

namespace TorveDor.Document.ViewModels
{
    /// <inheritdoc cref="IChatAddDocumentViewModel" />
    public class ChatAddDocumentViewModel : BasePopupViewModel, IChatAddDocumentViewModel
    {
        #region CONTROLS

        private readonly IDocumentRepository _repository;
        /// <summary>
        /// Holds the last parameter raised by the search overlay and is null until the first
        /// search. Because it persists, every later GetData call uses it, and a parameter with an
        /// empty term sends GetData back to recent documents.
        /// </summary>
        private SearchParameter _searchParameter;

        #endregion

        #region PROPERTIES

        private ObservableCollection<DocumentListCellModel> _documentList;
        public ObservableCollection<DocumentListCellModel> DocumentList
        {
            get
            {
                return _documentList;
            }
            set
            {
                if (Equals(_documentList, value))
                {
                    return;
                }
                _documentList = value;
                RaisePropertyChanged(() => DocumentList);
            }
        }

        private bool _isDataLoading;
        /// <summary>
        /// Indicates whether data is being loaded.
        /// </summary>
        public bool IsDataLoading
        {
            get
            {
                return _isDataLoading;
            }
            set
            {
                if (_isDataLoading == value)
                {
                    return;
                }
                _isDataLoading = value;
                RaisePropertyChanged(() => IsDataLoading);
            }
        }

        private SearchOverlayViewModel _searchOverlay;
        /// <summary>
        /// Gets the searchOverlayViewModel instance.
        /// </summary>
        public SearchOverlayViewModel SearchOverlay
        {
            get
            {
                return _searchOverlay;
            }
            private set
            {
                if (Equals(_searchOverlay, value))
                {
                    return;
                }
                _searchOverlay = value;
                RaisePropertyChanged(() => SearchOverlay);
            }
        }

        #endregion

        #region COMMANDS AND HANDLERS

        /// <inheritdoc cref="IChatAddDocumentViewModel.EntityHandled"/>
        public event EventHandler<EntityResult> EntityHandled;
        
        #endregion

        #region METHODS

        /// <inheritdoc cref="IChatAddDocumentViewModel" />
        public ChatAddDocumentViewModel(IDocumentRepository repository)
        {
            AnalyticsScreenName = "ChatAddDocumentView";
            _repository = repository;

            // The list is created once here. GetData clears and refills this same instance rather
            // than assigning a new one, so views bound to DocumentList keep their binding.
            DocumentList = new ObservableCollection<DocumentListCellModel>();

            SetTitle(Translator.Translate("43782", "Select Document"));

            SearchOverlay = new SearchOverlayViewModel(
                Translator.Translate("40505", "Search Documents"),
                true,
                AnalyticsScreenName,
                false);

            // The handler is attached right after the overlay is created, so any search run in the
            // overlay reloads the list through HandleSearchOverlaySearchStarted.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay?.SetInMonitorTab(true);
            SearchOverlay?.SetBusy(false);
        }

        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SearchStarted");
            // The parameter is stored before GetData runs because GetData reads the field rather
            // than taking an argument.
            _searchParameter = e;
            GetData();
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets called when the BasePageViewModel is initialized
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData();
        }

        /// <summary>
        /// Because this is async void, OnInitialized and the search handler return without waiting
        /// for it. The busy flags reset at the end run after both the success path and either catch
        /// path.
        /// </summary>
        private async void GetData()
        {
            IsDataLoading = true;

            try
            {
                List<Models.DocumentListItem> data = null;

                // The choice of source works like this: the term "report" with Option
                // TitleAndContent calls SearchDocumentsAsync("report", true, null); any other
                // option passes false; a null parameter or an empty term loads recent documents
                // instead.
                if (_searchParameter != null && !string.IsNullOrEmpty(_searchParameter.SearchTerm))
                {
                    // A search shows progress through the overlay's busy state, while a
                    // recent-documents load uses the base IsLoading flag. The cleanup below resets
                    // both.
                    SearchOverlay.SetBusy(true);
                    data = await _repository.SearchDocumentsAsync(_searchParameter.SearchTerm, _searchParameter.Option == SearchOption.TitleAndContent, null);
                }
                else
                {
                    IsLoading = true;
                    data = await _repository.GetRecentDocuments();
                }

                // A null result leaves the current cells in place. A non-null result, even an
                // empty one, clears the list first, so the list shows only the latest load.
                if (data != null)
                {
                    DocumentList.Clear();
                    foreach (var item in data)
                    {
                        // Every cell is built with SortingOption.Modified and no second argument,
                        // whichever branch supplied the data.
                        var cellModel = new DocumentListCellModel(item, null, SortingOption.Modified);
                        cellModel.Tapped += Cell_Tapped;
                        DocumentList.Add(cellModel);
                    }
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

            SearchOverlay.SetBusy(false);
            IsLoading = false;
            IsDataLoading = false;
        }

        private void Cell_Tapped(object sender, EventArgs e)
        {
            // Only senders of type DocumentListCellModel raise EntityHandled; the pattern match
            // drops any other sender without sending the analytics event.
            if (sender is DocumentListCellModel cell)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
                EntityHandled?.Invoke(this, new EntityResult
                {
                    Identifier = cell.Id.ToString(),
                    Type = ChatAttachmentType.DocumentOrActivity
                });
            }
        }
        
        #endregion
    }
}
