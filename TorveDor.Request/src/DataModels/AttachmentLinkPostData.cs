/*
 * Pairs one entity id with the attachment ids to link to it.
 */
using System.Collections.Generic;

namespace TorveDor.Request.DataModels
{
    public class AttachmentLinkPostData
    {
        public string entityId { get; set; }
        public List<string> attachmentIds { get; set; }
    }
}
