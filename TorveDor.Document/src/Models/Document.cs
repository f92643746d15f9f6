/*
 * Models one document. Fixed metadata such as dates, creator, check-out state and flags are plain
 * properties. The editable fields live as named, typed entries in Properties, which the
 * constructor seeds. Subject, DocumentNumber, Body, ProjectNumber and SecurityLevel wrap the Value
 * of the first Properties entry with a matching name, so they read and write that shared list
 * rather than fields of their own. They only reach a value while such an entry exists with the
 * generic type their cast expects.
 */
using CyveTix.Synergy.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;


namespace TorveDor.Document.Models
{
    public class Document
    {

        public Document()
        {
            // ProjectNumber and Subject each appear twice in this list. Name lookups take the
            // first match by position, so the wrappers use the earlier entry, and the later one is
            // reachable only through Properties. The casts in the wrappers need the first entry's
            // type to match: string for Subject, Body and ProjectNumber, and int? for HID and
            // SecurityLevel. If Properties is replaced with other types, the cast throws
            // InvalidCastException.
            Properties = new List<IDocumentProperty>()
            {
                new DocumentProperty<string>() {Name = "ProjectNumber", DataType = DataType.Text},
                       new DocumentProperty<Guid?>() {Name = "AccountContactID", DataType = DataType.Int},
                 new DocumentProperty<Guid?>() {Name = "AccountContactName", DataType = DataType.Int},
                 new DocumentProperty<Guid?>() {Name = "AssociateID", DataType = DataType.Int},
                new DocumentProperty<string>() {Name = "Subject", DataType = DataType.Int},
                 new DocumentProperty<string>() {Name = "AssociateName", DataType = DataType.Text},
                 new DocumentProperty<int?>() {Name = "SecurityLevel", DataType = DataType.Integer},
                new DocumentProperty<string>() {Name = "ProjectNumber", DataType = DataType.Text},
                 new DocumentProperty<string>() {Name = "ProjectDescription", DataType = DataType.Text},
                 new DocumentProperty<string>() {Name = "Body", DataType = DataType.Text},
                 new DocumentProperty<string>() {Name = "Subject", DataType = DataType.Text},
                new DocumentProperty<int?>() {Name = "HID", DataType = DataType.Integer},
                   new DocumentProperty<string>() {Name = "Item", DataType = DataType.Text},
                   new DocumentProperty<string>() {Name = "ItemDescription", DataType = DataType.Text},
                   new DocumentProperty<string>() {Name = "TypeName", DataType = DataType.Text},
                   new DocumentProperty<string>()  {Name = "PersonID", DataType = DataType.Integer},
                    new DocumentProperty<string>() {Name = "PersonName", DataType = DataType.Text}


            };
        }
        public Guid? ContactId { get; set; }
        public string ContactName { get; set; }
        public Guid? AccountId { get; set; }
        public string AccountName { get; set; }
        public int AttachmentCount { get; set; }

        public Guid Id { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int Status { get; set; }
        public string StatusDescription { get; set; }
        public bool UseApproval { get; set; }
        public bool UseCheckOut { get; set; }
        public bool UseAttachments { get; set; }
        public string VersionType { get; set; }
        public DateTime? CheckedOutDate { get; set; }
        public int CheckedOutBy { get; set; }
        public string CheckedOutByName { get; set; }
        public DocumentProperty<string> SubjectProperty
        {
            get
            {
                // Returns null when Properties is null or has no "Subject" entry. Name.Equals
                // compares ordinally and is case-sensitive, so "subject" does not match, and an
                // entry with a null Name throws NullReferenceException during the search.
                if (Properties == null || Properties.FirstOrDefault(p => p.Name.Equals("Subject")) == null) return null;
                return (DocumentProperty<string>)Properties.FirstOrDefault(p => p.Name.Equals("Subject"));
            }
        }
        /// <summary>
        /// When no Subject entry exists, the getter yields null and the setter drops the value
        /// without error.
        /// </summary>
        public string Subject
        {
            get
            {
                return SubjectProperty?.Value;
            }
            set
            {
                if (SubjectProperty != null) SubjectProperty.Value = value;
            }

        }

        public DocumentProperty<int?> DocumentNumberProperty
        {
            get
            {
                if (Properties == null || Properties.FirstOrDefault(p => p.Name.Equals("HID")) == null) return null;
                return (DocumentProperty<int?>)Properties.FirstOrDefault(p => p.Name.Equals("HID"));
            }
        }
        /// <summary>
        /// The document number is the Value of the HID entry. A null Value reads as 0, so a
        /// document whose HID is unset shows number 0.
        /// </summary>
        public int DocumentNumber
        {
            get
            {
                if (!DocumentNumberProperty.Value.HasValue)
                {
                    return 0;
                }
                return DocumentNumberProperty.Value.Value;
            }
            set
            {
                if (DocumentNumberProperty != null) DocumentNumberProperty.Value = value;
            }

        }
        public DocumentProperty<string> BodyProperty
        {
            get
            {
                if (Properties == null || Properties.FirstOrDefault(p => p.Name.Equals("Body")) == null) return null;
                return (DocumentProperty<string>)Properties.FirstOrDefault(p => p.Name.Equals("Body"));
            }
        }
        public string Body
        {
            get
            {
                return BodyProperty?.Value;
            }
            set
            {
                if (BodyProperty != null) BodyProperty.Value = value;
            }
        }

        public DocumentProperty<string> ProjectNumberProperty
        {
            get
            {
                if (Properties == null || Properties.FirstOrDefault(p => p.Name.Equals("ProjectNumber")) == null) return null;
                return (DocumentProperty<string>)Properties.FirstOrDefault(p => p.Name.Equals("ProjectNumber"));
            }
        }
        public string ProjectNumber
        {
            get
            {
                return ProjectNumberProperty?.Value;
            }
            set
            {
                if (ProjectNumberProperty != null) ProjectNumberProperty.Value = value;
            }
        }
        public DocumentProperty<int?> SecurityLevelProperty
        {
            get
            {
                if (Properties == null || Properties.FirstOrDefault(p => p.Name.Equals("SecurityLevel")) == null) return null;
                return (DocumentProperty<int?>)Properties.FirstOrDefault(p => p.Name.Equals("SecurityLevel"));
            }
        }
        /// <summary>
        /// A missing SecurityLevel entry and a null Value both read as 0. Any value set is stored
        /// as a non-null int?, so a level of 0 set explicitly cannot be told apart from an unset
        /// one.
        /// </summary>
        public int SecurityLevel
        {
            get
            {
                return SecurityLevelProperty?.Value ?? 0;
            }
            set
            {
                if (SecurityLevelProperty != null) SecurityLevelProperty.Value = value;
            }
        }
        public int ModifierId { get; set; }
        public string ModifierName { get; set; }
        public DateTime CreatedDate { get; set; }
        public int CreatorId { get; set; }
        public string CreatorName { get; set; }
        public string TypeName { get; set; }
        public bool IsEmail { get; set; }
        public Guid? RequestID { get; set; }
        public Guid? JobHeaderID { get; set; }
        public string Division { get; set; }

        public List<DocumentAction> Actions { get; set; }
        public List<Models.AttachmentListItem> Attachments { get; set; }

        /// <summary>
        /// The constructor never assigns Id, so every freshly built Document reports IsNew until an
        /// Id other than Guid.Empty is set.
        /// </summary>
        public bool IsNew => Id == Guid.Empty;

        public int? Type { get; set; }

        /// <summary>
        /// Assigning a new list changes what every wrapper above resolves to. If it is set to null,
        /// the string and SecurityLevel wrappers read null or 0, and their setters do nothing.
        /// </summary>
        public List<IDocumentProperty> Properties { get; set; }
    }


}
