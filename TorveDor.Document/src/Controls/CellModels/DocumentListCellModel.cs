/*
 * Presents one document or note list item as a row. Text and counts are copied once, the numeric
 * document type is mapped to a card type, and two commands route taps. Row taps go to Tapped
 * subscribers with the cell as sender. Attachment taps go to the optional cell delegate by
 * document id. Only the subject's line break mode can change after construction.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using TorveDor.Document.Constants;
using TorveDor.Document.Controls.CellViews;
using TorveDor.Document.Models;
using Xamarin.Forms;

namespace TorveDor.Document.Controls.CellModels
{
    /// <summary>
    /// One row of a document or notes list. A tap on the row raises Tapped; a tap on the
    /// attachment count hands the document id to the cell delegate.
    /// </summary>
    public class DocumentListCellModel : BaseCellModel<DocumentListCell>
    {
        private readonly IDocumentListCellDelegate _cellDelegate;
        /// <summary>
        /// Starts as word wrap. The owner may change it, and the setter notifies the view only on a
        /// real change.
        /// </summary>
        private LineBreakMode _subjectLineBreakMode = LineBreakMode.WordWrap;

        public DocumentListCellModel(DocumentListItem item, IDocumentListCellDelegate cellDelegate, SortingOption sortingOption = SortingOption.None)
        {
            _cellDelegate = cellDelegate;
            Item = item;
            SortingOption = sortingOption;
            Id = item.Id;
            Subject = item.Subject;
            TypeName = item.TypeName;
            IsEmail = item.IsEmail;
            AttachmentCount = item.AttachmentCount;
            DocumentType = DocumentTypeFromNumber(item.DocumentType);
            PaperClipIcon = SvgIconLoader.GetStream(CoreIcons.PaperClip);

            TapCommand = new Command(() => Tapped?.Invoke(this, EventArgs.Empty));
            // With no delegate, the attachment tap does nothing.
            AttachmentTappedCommand = new Command(() => _cellDelegate?.AttachmentTapped(Id));
        }

        public event EventHandler Tapped;

        public DocumentListItem Item { get; }
        public SortingOption SortingOption { get; }
        public Guid Id { get; }
        public string Subject { get; }
        public string TypeName { get; }
        public bool IsEmail { get; }
        public int AttachmentCount { get; }
        public TorveDor.Document.ViewModels.DocumentType DocumentType { get; }
        public Stream PaperClipIcon { get; }

        /// <summary>
        /// The paper clip and count show only when the item has at least one attachment.
        /// </summary>
        public bool AttachmentVisible => AttachmentCount > 0;

        public LineBreakMode SubjectLineBreakMode
        {
            get => _subjectLineBreakMode;
            set
            {
                if (_subjectLineBreakMode == value)
                    return;

                _subjectLineBreakMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubjectLineBreakMode)));
            }
        }

        public ICommand TapCommand { get; }
        public ICommand AttachmentTappedCommand { get; }

        /// <summary>
        /// The notes type and the payroll slip type get their own cards. Any other number,
        /// including an unknown one, becomes an ordinary document card.
        /// </summary>
        private static TorveDor.Document.ViewModels.DocumentType DocumentTypeFromNumber(int documentType)
        {
            if (documentType == DocumentConstants.NotesDocumentType)
                return TorveDor.Document.ViewModels.DocumentType.NotesCard;
            if (documentType == DocumentConstants.payrollSlipDocumentType)
                return TorveDor.Document.ViewModels.DocumentType.PayrollCard;
            return TorveDor.Document.ViewModels.DocumentType.Document;
        }
    }
}
