/*
 * Builds the request body for a document action. Name holds the action, and InputMessage is a list
 * of typed name/value entries with every value sent as a string. The private constructor copies in
 * only the properties that report themselves dirty. The public constructors then either append the
 * id, an optional type and an optional action id, or insert the type at the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorveDor.Document.Models;

namespace TorveDor.Document.DataModels
{
    internal class DocumentPost
    {
        /// <summary>
        /// Only dirty properties are copied, so unchanged fields are not posted. A null properties
        /// sequence leaves an empty list rather than throwing.
        /// </summary>
        private DocumentPost(string action, IEnumerable<IDocumentProperty> properties)
        {
            Name = action;
            InputMessage = new List<DocumentDataProperty>();
            if (properties != null)
            {
                foreach (var inputProperty in properties.Where(p => p.IsDirty()))
                {
                    InputMessage.Add(new DocumentDataProperty(inputProperty));
                }
            }
        }
        /// <summary>
        /// Delegates with an empty action id, so no action-id entry is added.
        /// </summary>
        public DocumentPost(string action, Guid documentId, int? documentType, IEnumerable<IDocumentProperty> properties) : this(action, string.Empty, documentId, documentType, properties)
        {
        }     

        public DocumentPost(string action, string actionId, Guid documentId, int? documentType, IEnumerable<IDocumentProperty> properties) : this(action, properties)
        {
            // The ID entry is always added. An empty Guid posts ID as "", otherwise the Guid's
            // string form is sent.
            InputMessage.Add(new DocumentDataProperty(documentId == Guid.Empty ? "" : documentId.ToString()));
            if (documentType.HasValue)
            {
                InputMessage.Add(new DocumentDataProperty(documentType.Value));
            }
            if (!string.IsNullOrWhiteSpace(actionId))
            {
                // The entry name is the action plus "ID". For example, action "Approve" with id
                // "42" gives Name "ApproveID" and Value "42".
                InputMessage.Add(new DocumentDataProperty(action, actionId));
            }
        }
        public DocumentPost(string action, int documentType, IEnumerable<IDocumentProperty> properties) : this(action, properties)
        {
            // Inserting at index 0 puts the Type entry ahead of the dirty properties, whereas the
            // other public constructor appends entries after them.
            InputMessage.Insert(0, new DocumentDataProperty(documentType));
        }

        public string Name { get; set; }
        public List<DocumentDataProperty> InputMessage { get; set; }
    }

    /// <summary>
    /// One entry of the posted message. Every constructor stores the value as text and tags it with
    /// a data type name.
    /// </summary>
    internal class DocumentDataProperty
    {
        public DocumentDataProperty(string documentId)
        {
            DataType = "Guid";
            Name = "ID";
            Value = documentId;

        }

        public DocumentDataProperty(string action, string actionId)
        {
            DataType = "String";
            Name = action + "ID";
            Value = actionId;
        }
        public DocumentDataProperty(int requestType)
        {
            DataType = "Int32";
            Name = "Type";
            // The int is sent as text. For example, 3 becomes "3" with DataType "Int32".
            Value = requestType.ToString();
        }
        /// <summary>
        /// The data type name and the string value both come from the property itself, through
        /// DataTypeString and ToDataString.
        /// </summary>
        public DocumentDataProperty(IDocumentProperty property)
        {
            DataType = property.DataTypeString;
            Name = property.Name;
            Value = property.ToDataString();
        }
        public string DataType { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

}
