/*
 * Plain settable property bag with no logic, grouping a document ID, an optional type number, a
 * document model and a view model.
 */
using CyveTix.App.ViewModels.BaseClasses;
using System;

namespace TorveDor.Document.ViewModels
{
    public class NotesEditParameter
    {
        public Guid DocumentID { get; set; }
        /// <summary>
        /// Nullable, so null means no type was supplied.
        /// </summary>
        public int? DocumentType { get; set; }
        public Models.Document CurrentDocument { get; set; }
        public BaseViewModel BackTo { get; set; }
    }
}
