/*
 * Defines the shape of one document as loaded for display. It has a header with identity, audit,
 * status and feature flags, plus the document's properties, its available actions and its
 * attachments. Each of the three lists is wrapped in ResultsList.
 */
using CyveTix.DataSources.DataModels;
using System;

namespace TorveDor.Document.DataModels
{
    public class ActionData
    {
        public string Name { get; set; }
        public string Caption { get; set; }
    }

    /// <summary>
    /// One field of a document with its value and display text. The flags tell the UI whether the
    /// field can be edited, must be filled, or is withheld for lack of rights.
    /// </summary>
    public class DocumentPropertyData
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public string DataType { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsNoRights { get; set; }
        public string SelectionValues { get; set; }
        /// <summary>
        /// The raw value is typed object, while DisplayValue and DisplayDescription carry separate
        /// text for showing it.
        /// </summary>
        public object Value { get; set; }
        public string Entity { get; set; }
        public string DisplayValue { get; set; }
        public string DisplayDescription { get; set; }
        public string ResultCol { get; set; }
        public bool IsBrowseable { get; set; }

        public string LeadingFields { get; set; }
    }

    public class DocumentData
    {
        public DocumentHeaderData DocumentHeader { get; set; }

        public ResultsList<DocumentPropertyData> Document { get; set; }

        public ResultsList<ActionData> Actions { get; set; }

        public ResultsList<AttachmentListItemData> Attachments { get; set; }

    }

    public class DocumentHeaderData
    {
        public Guid DocumentID { get; set; }
        /// <summary>
        /// ParentID is nullable, so a document may have no parent.
        /// </summary>
        public Guid? ParentID { get; set; }
        public int DocumentType { get; set; }
        public Guid CategoryID { get; set; }
        /// <summary>
        /// Modified, Created and CheckedOut are strings, not DateTime, so they are kept as received
        /// and any parsing falls to callers.
        /// </summary>
        public string Modified { get; set; }
        public int Modifier { get; set; }
        public string ModifierName { get; set; }
        public string Created { get; set; }
        public int Creator { get; set; }
        public string CreatorName { get; set; }
        public int DocumentAttachmentCount { get; set; }
        public string DocumentTypeDescription { get; set; }
        public int Status { get; set; }
        public string StatusDescription { get; set; }
        public bool UseApproval { get; set; }
        public bool UseCheckOut { get; set; }
        public bool UseAttachments { get; set; }
        public string VersionType { get; set; }
        public string CheckedOut { get; set; }
        public int CheckedOutBy { get; set; }
        public string CheckedOutByName { get; set; }
    }
}
