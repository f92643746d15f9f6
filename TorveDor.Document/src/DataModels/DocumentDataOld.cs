/*
 * Holds a flat document record. It has a subject, a body, audit fields, a type, a status, and
 * optional links to a contact, an associate, a person and a project. Its dates are DateTime,
 * unlike the string dates in DocumentHeaderData.
 */
using System;

namespace TorveDor.Document.DataModels
{
    public class DocumentDataOld
    {
        /// <summary>
        /// The linked ids are nullable, so a document can exist without each link. Every id is
        /// paired with a name field for display.
        /// </summary>
        public Guid? AccountContactID { get; set; }
        public string AccountContactName { get; set; }
        public Guid? AssociateID { get; set; }
        public string AssociateName { get; set; }
        public int AttachmentCount { get; set; }
        public Guid ID { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string Subject { get; set; }
        public int Modifier { get; set; }
        public string ModifierName { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Creator { get; set; }
        public int SecurityLevel { get; set; }
        public string CreatorName { get; set; }
        public string TypeName { get; set; }
        public int HID { get; set; }
        public bool IsEmail { get; set; }
        public string Body { get; set; }
        public string ProjectNumber { get; set; }
        public int Status { get; set; }
        public string StatusText { get; set; }
        public int? PersonID { get; set; }
        public string PersonName { get; set; }


    }
}
