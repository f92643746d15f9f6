/*
 * Extends the shared browser post with a document type and a document id, so document browsing can
 * be narrowed by both.
 */
using CyveTix.Synergy.DataModels;
using System;

namespace TorveDor.Document.DataModels
{
    public class DocumentBrowserPost : BrowserPost
    {
        public DocumentBrowserPost(IEntityProperty property, int type, Guid? id, int sessionId, string search) : base(property, sessionId, search)
        {
            DocumentType = type;
            // Null and Guid.Empty both become an empty string, so neither posts the all-zero Guid
            // text; any other id is sent in its standard string form.
            DocumentID = !id.HasValue || id.Value.Equals(Guid.Empty) ? string.Empty : id.Value.ToString();
        }

        public int DocumentType { get; set; }
        public string DocumentID { get; set; }
    }
}
