using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using Calvetro.FieldService.DataModels.Database;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// Field service document attachments viewmodel
    /// </summary>
    public class FSDocumentAttachmentsViewModel : BasePopupViewModel, IFSDocumentAttachmentsViewModel
    {
        #region Private

        /// <summary>
        /// navigation service variable
        /// </summary>
        private readonly INavigationService _navigationService;
        /// <summary>
        /// document repository variable
        /// </summary>
        private readonly IDocumentRepository _documentRepository;
        /// <summary>
        /// used to hold attachment list
        /// </summary>
        private ObservableCollection<AttachmentListCellModel> _attachmentsList;

        /// <summary>
        /// Holding the the document attachment variable
        /// </summary>
        private List<DBDocumentAttachment> _documentAttachment;
        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="FSDocumentAttachmentsViewModel" /> class.
        /// </summary>
        /// <param name="navigationService">Navigation service</param>
        /// <param name="documentRepository">Document repository </param>
        public FSDocumentAttachmentsViewModel(INavigationService navigationService, IDocumentRepository documentRepository)
        {
            _navigationService = navigationService;
            _documentRepository = documentRepository;
            TapCommand = new Command<AttachmentListCellModel>(HandleTapCommandAsync);
            AnalyticsScreenName = "DocumentAttachments";
            SetTitle(Translator.Translate("445", "Attachments"));
        }

        /// <summary>
        /// On view initialization
        /// Get the list of attachments
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The list is built synchronously from the parameter that was passed in, so no loading
            // indicator is needed. The parameter must already be set before initialization, or the
            // list stays unset.
            IsLoading = false;
            GetData();
        }

        /// <summary>
        /// On loading cancelled
        /// </summary>
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Cancelling the load also cancels whatever the repository is running.
            _documentRepository.Cancel();
        }

        #endregion
        #region Public

        /// <summary>
        /// Gets or sets the attachments list.
        /// </summary>
        public ObservableCollection<AttachmentListCellModel> AttachmentsList { get => _attachmentsList; set { if (Equals(_attachmentsList, value)) return; _attachmentsList = value; OnPropertyChanged(nameof(AttachmentsList)); } }

        /// <summary>
        ///Gets or sets the attachment file
        /// </summary>
        public List<DBDocumentAttachment> Parameter { get => _documentAttachment; set { if (Equals(_documentAttachment, value)) return; _documentAttachment = value; OnPropertyChanged(nameof(Parameter)); } }

        /// <summary>
        /// Gets the tap command.
        /// </summary>
        public ICommand TapCommand { get; }
        #endregion

        #region Private

        /// <summary>
        /// Handles the tap command.
        /// </summary>
        /// <param name="cell">current cell</param>
        private void HandleTapCommandAsync(AttachmentListCellModel cell)
        {
            if (cell != null)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
                // The file is opened only when the item has a document id and the attachment data
                // was passed in. The lookup matches the attachment by id; if no entry matches, the
                // lookup returns null and reading its data throws.
                if (cell.Item.DocumentId != null && Parameter != null)
                    FileHelper.LaunchFile(Parameter.FirstOrDefault(f => f.AttachmentID.Equals(cell.Item.Id)).Data, cell.AttachmentFileName);
            }
        }

        /// <summary>
        /// Gets the list of attachments
        /// </summary>
        private void GetData()
        {
            if (Parameter != null)
            {
                var attachmentsListItem = new ObservableCollection<AttachmentListCellModel>();
                foreach (var item in Parameter)
                {
                    var attachmentItem = new AttachmentListItem();
                    attachmentItem.Id = item.AttachmentID;
                    attachmentItem.DocumentId = item.DocumentID;
                    attachmentItem.AttachmentFileName = item.FileName;
                    // The extension is the text after the last dot, so "report.v2.pdf" gives "pdf"
                    // and a name with no dot gives an empty string. A name ending in a dot also
                    // gives an empty string. A null file name throws here.
                    var splitedName = item.FileName.Split('.');
                    attachmentItem.AttachmentFileExtension = splitedName.Length > 1 ? splitedName[splitedName.Length - 1] : "";
                    attachmentsListItem.Add(new AttachmentListCellModel(attachmentItem));
                }
                // A new collection is built and assigned in a single step, so the bound list
                // changes once rather than once for each item.
                AttachmentsList = attachmentsListItem;
            }
        }

        #endregion
    }
}
