/*
 * Carries an entity id and the list of attachment ids to link to that entity.
 */
using System.Collections.Generic;

namespace TorveDor.Document.DataModels
{
    public class AttachmentLinkPostData
    {
        public string entityId { get; set; }
        public List<string> attachmentIds { get; set; }
    }
}
