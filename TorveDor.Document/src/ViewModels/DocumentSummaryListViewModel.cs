/*
 * Shows a popup list of summary cells, one per repository summary item, for the entity named in
 * the parameter, and opens the document list for whichever cell is tapped. The parameter should be
 * set before initialization, because OnInitialized calls GetData, which passes the entity name and
 * value to the repository and wraps each returned item in a cell model. A tap reuses the original
 * monitor item as the navigation parameter, with the tapped cell's type in place of its own, and
 * then closes the popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;

namespace TorveDor.Document.ViewModels
{
    public class DocumentSummaryParameter
    {
        public string EntityName { get; set; }
        public string EntityValue { get; set; }
        public DocumentMonitorItem OriginalParameter { get; set; }
    }

    public class DocumentSummaryListViewModel : BasePopupViewModel, IDocumentSummaryListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IDocumentRepository _repository;

        public DocumentSummaryListViewModel(INavigationService navigationService, IDocumentRepository repository)
        {
            _navigationService = navigationService;
            _repository = repository;

            SetTitle(Translator.Translate("25", "Summary"));

            TapCommand = new Command<DocumentSummaryCellModel>(HandleTapCommand);

            AnalyticsScreenName = "DocumentSummaryList";
        }

        private DocumentSummaryParameter _parameter;
        public DocumentSummaryParameter Parameter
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

        private ObservableCollection<DocumentSummaryCellModel> _summaryList;
        public ObservableCollection<DocumentSummaryCellModel> SummaryList
        {
            get { return _summaryList; }
            set
            {
                if (Equals(_summaryList, value))
                    return;

                _summaryList = value;
                OnPropertyChanged();
            }
        }

        public ICommand TapCommand { get; }
        /// <summary>
        /// Set while a tap is being handled, so a second tap is ignored until the flag is cleared
        /// again.
        /// </summary>
        private bool _itemTapped;
        private void HandleTapCommand(DocumentSummaryCellModel cell)
        {
            if (cell == null)
                return;

            if (_itemTapped)
                return;

            // Without a parameter or its original monitor item there is nothing to navigate with,
            // so the tap does nothing.
            if (Parameter == null)
                return;

            if (Parameter.OriginalParameter == null)
                return;

            _itemTapped = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

            // The type ID, type description and screen name of the item passed in are replaced
            // with the tapped cell's values before it is handed to the document list.
            var newParameter = Parameter.OriginalParameter;
            newParameter.DocumentTypeID = cell.DocumentTypeID;
            newParameter.DocumentTypeDescription = cell.DocumentTypeDescription;
            newParameter.ScreenName = "DocumentListFromSummary";

            _navigationService.NavigateTo<IDocumentListViewModel>(newParameter);

            // The flag is cleared before the popup closes.
            _itemTapped = false;
            Close(true);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            GetData();
        }

        /// <summary>
        /// Async void, so every failure is caught and passed to the shared handler here. IsLoading
        /// is reset after the try block on both success and failure.
        /// </summary>
        private async void GetData()
        {
            IsLoading = true;

            try
            {
                // A null Parameter passes null entity name and value rather than throwing here.
                var list = await _repository.GetSummaryList(Parameter?.EntityName, Parameter?.EntityValue);

                // When the repository returns null, SummaryList keeps its previous value, which is
                // null on the first load.
                if (list != null)
                {
                    var collection = new ObservableCollection<DocumentSummaryCellModel>();
                    foreach (var item in list)
                    {
                        collection.Add(new DocumentSummaryCellModel(item));
                    }

                    // Building the collection first and assigning it once raises a single property
                    // change instead of one change per added cell.
                    SummaryList = collection;
                }
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
            IsLoading = false;
        }
    }
}
