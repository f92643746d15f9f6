/*
 * Plain property holders: one carries a document's ID, optional type, loaded document, a view
 * model reference, sidebar and tab state, and a list of name/display/value prefill entries.
 */
using System;
using System.Collections.Generic;
using CyveTix.App.ViewModels.BaseClasses;

namespace TorveDor.Document.ViewModels
{
    public class DocumentPrefillObject
    {
        public string PropertyName { get; set; }
        public string DisplayValue { get; set; }
        public object Value { get; set; }
    }
    public class DocumentEditParameter
    {
        public Guid DocumentID { get; set; }

        /// <summary>
        /// Nullable, so "no type given" stays distinct from type 0.
        /// </summary>
        public int? DocumentType { get; set; }

        public Models.Document CurrentDocument { get; set; }

        public BaseViewModel BackTo { get; set; }

        public bool IsSideBarOpen { get; set; }
        public int SelectedTab { get; set; }

        /// <summary>
        /// Starts as an empty list, so it can be enumerated without a null check unless a caller
        /// assigns null.
        /// </summary>
        public List<DocumentPrefillObject> PrefillData { get; set; } = new List<DocumentPrefillObject>();
    }
}
