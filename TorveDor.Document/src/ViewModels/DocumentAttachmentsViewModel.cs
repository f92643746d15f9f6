/*
 * A popup lists the attachments of the document whose Guid is held in Parameter and opens an
 * attachment when it is tapped. OnInitialized clears the base loading flag and calls GetData.
 * GetData does nothing while Parameter is Guid.Empty; otherwise it replaces AttachmentsList with a
 * new collection of cells built from the repository's list. TapCommand downloads Local attachments
 * through the repository and launches them, and it opens OneDrive and VirtualDoc attachments by
 * their URL. Cancelling loading is forwarded to the repository's Cancel.
 */
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorveDor.Document.ViewModels
{
    /// <inheritdoc cref="IDocumentAttachmentsViewModel" />
    public class DocumentAttachmentsViewModel : BasePopupViewModel, IDocumentAttachmentsViewModel
    {
        #region CONTROLS

        private readonly INavigationService _navigationService;
        private readonly IDocumentRepository _documentRepository;
        /// <summary>
        /// Set only while a tap on a cell with a DocumentId is being handled. HandleTapCommandAsync
        /// drops any tap that arrives during that time.
        /// </summary>
        private bool _isBusy;

        #endregion

        #region PROPERTIES

        private ObservableCollection<AttachmentListCellModel> _attachmentsList;
        /// <inheritdoc cref="IDocumentAttachmentsViewModel.AttachmentsList" />
        public ObservableCollection<AttachmentListCellModel> AttachmentsList
        {
            get
            {
                return _attachmentsList;
            }
            set
            {
                if (Equals(_attachmentsList, value))
                {
                    return;
                }
                _attachmentsList = value;
                RaisePropertyChanged(() => AttachmentsList);
            }
        }

        /// <summary>
        /// Guid.Empty means no document, and GetData then loads nothing. The value has to be set
        /// before OnInitialized runs for attachments to appear.
        /// </summary>
        private Guid _parameter;

        /// <inheritdoc cref="IDocumentAttachmentsViewModel.Parameter"/>
        public Guid Parameter
        {
            get
            {
                return _parameter;
            }
            set
            {
                if (_parameter == value)
                {
                    return;
                }
                _parameter = value;
                RaisePropertyChanged(() => Parameter);
            }
        }

        /// <inheritdoc cref="IDocumentAttachmentsViewModel.TapCommand" />
        public ICommand TapCommand { get; }

        #endregion

        #region METHODS

        /// <inheritdoc cref="IDocumentAttachmentsViewModel" />
        public DocumentAttachmentsViewModel(INavigationService navigationService, IDocumentRepository documentRepository)
        {
            _navigationService = navigationService;
            _documentRepository = documentRepository;

            // The command receives the bound CommandParameter as an AttachmentListCellModel. A
            // null parameter is ignored by the handler.
            TapCommand = new Command<AttachmentListCellModel>(HandleTapCommandAsync);
            AnalyticsScreenName = "DocumentAttachments";

            SetTitle(Translator.Translate("445", "Attachments"));
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets called when the BaseViewModel is initialized
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // IsLoading is cleared before the load starts, and GetData never sets it, so no base
            // loading indicator shows while attachments are fetched.
            IsLoading = false;
            GetData();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // After the base handling, cancellation is also passed to the repository that GetData
            // and the tap handler call.
            _documentRepository.Cancel();
        }

        private async void HandleTapCommandAsync(AttachmentListCellModel cell)
        {
            if (_isBusy || cell == null)
            {
                return;
            }

            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

            // A cell without a DocumentId still sends the analytics event, but nothing is opened
            // and no busy flags are set.
            if (cell.Item.DocumentId.HasValue)
            {
                _isBusy = true;
                cell.IsLoading = true;

                try
                {
                    if (cell.Item.AttachmentType == AttachmentType.Local)
                    {
                        // The request uses Item.AttachmentFileName, while the launch call on the
                        // next line takes the cell's AttachmentFileName.
                        var file = await _documentRepository.GetAttachmentAsync(cell.Item.DocumentId.Value, cell.Item.Id, cell.Item.AttachmentFileName);
                        FileHelper.LaunchFile(file, cell.AttachmentFileName);
                    }
                    else if (cell.Item.AttachmentType == AttachmentType.OneDrive || cell.Item.AttachmentType == AttachmentType.VirtualDoc)
                    {
                        // An empty or null URL opens nothing. A malformed URL makes the Uri
                        // constructor throw, and the catch below passes that exception to
                        // HandleException.
                        if (!string.IsNullOrEmpty(cell.Item.AttachmentURL))
                        {
                            await Launcher.OpenAsync(new Uri(cell.Item.AttachmentURL));
                        }
                    }
                }

                catch (Exception ex)
                {
                    await Utilities.HandleException(ex);
                }

                // The flags are reset after the catch block, so a failed open also clears them. An
                // attachment type other than the three handled also reaches this reset without
                // opening anything.
                _isBusy = false;
                cell.IsLoading = false;
            }
        }

        private async void GetData()
        {
            if (Parameter != Guid.Empty)
            {
                try
                {
                    var items = await _documentRepository?.GetAttachmentList(Parameter);
                    // Cells are collected into a separate collection that is assigned once, so the
                    // setter raises a single change notification with the full list instead of one
                    // per added item.
                    var dataList = new ObservableCollection<AttachmentListCellModel>();
                    foreach (var item in items)
                    {
                        dataList.Add(new AttachmentListCellModel(item));
                    }
                    AttachmentsList = dataList;
                }
                catch (CalvetroAuthenticationException ex)
                {
                    await Utilities.HandleAuthenticationException(ex);
                }
                catch (Exception ex)
                {
                    await Utilities.HandleException(ex);
                }
            }
        }
        #endregion
    }
}
