/*
 * Repository contract for uploading attachments, singly or in batches with progress reporting. It
 * can also cancel an upload by its Guid and link uploaded attachments to a document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Repositories;
using TorveDor.Document.DataModels;
using TorveDor.Document.Models;

namespace TorveDor.Document.Repositories
{
    public interface IAttachmentRepository : IBaseRepository
    {
        void Cancel(Guid identifier);

        Task<Attachment> UploadAttachment(Attachment attachment);
        Task<Attachment> UploadAttachment(Attachment attachment, Guid identifier);

        /// <summary>
        /// File names and streams arrive as two separate lists. The document id may be null, and
        /// the result is a list of Guids.
        /// </summary>
        Task<List<Guid>> UploadMultipleAttachments(List<string> fileNames, List<Stream> files, Guid? documentId,
            IUploadProgress progressListener);
        Task<bool> LinkAttachmentsToDocument(AttachmentLinkPostData postData);
    }
}
