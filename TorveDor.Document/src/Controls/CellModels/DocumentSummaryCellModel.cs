/*
 * Copies one summary item's type id, name and count into a row, and raises Tapped with empty event
 * args when the row is tapped. Subscribers read the tapped type from the sender's properties.
 */
using System;
using System.Windows.Input;
using CyveTix.App.Controls;
using TorveDor.Document.Controls.CellViews;
using TorveDor.Document.Models;
using Xamarin.Forms;

namespace TorveDor.Document.Controls.CellModels
{
    /// <summary>
    /// One document type of the summary with its number of documents; a tap raises Tapped.
    /// </summary>
    public class DocumentSummaryCellModel : BaseCellModel<DocumentSummaryCellView>
    {
        public DocumentSummaryCellModel(DocumentSummaryListItem item)
        {
            Item = item;
            DocumentTypeID = item.Type;
            DocumentTypeDescription = item.DocumentTypeName;
            Count = item.Count;
            TapCommand = new Command(() => Tapped?.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler Tapped;

        public DocumentSummaryListItem Item { get; }
        /// <summary>
        /// Nullable and copied as is, so a summary row may carry no type id.
        /// </summary>
        public int? DocumentTypeID { get; }
        public string DocumentTypeDescription { get; }
        public int Count { get; }
        public ICommand TapCommand { get; }
    }
}
