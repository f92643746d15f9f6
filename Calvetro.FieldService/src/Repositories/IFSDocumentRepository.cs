using CyveTix.DataSources;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.Models;
using Document = TorveDor.Document.Models.Document;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calvetro.FieldService.Repositories
{
    /// <summary>
    /// Documents and attachments of jobs and contracts, read from the server or from the local
    /// database when offline.
    /// </summary>
    public interface IFSDocumentRepository
    {
        /// <summary>
        /// Uploads photo attachments for a main card, reporting progress through both callbacks;
        /// the returned Status holds the flags left after upload.
        /// </summary>
        Task<RepositoryResult<Status>> UploadImages(List<Attachment> attachments, IUploadImagesProgress uploadProgress, IUploadProgress fastProgress, MainCard mainCard);
        /// <summary>
        /// When set, online retrieval is skipped and local data is used.
        /// </summary>
        bool IgnoreOnline { get; set; }
        /// <summary>
        /// Geeft een lijst terug met documenten, vermindert attachments en print.
        /// </summary>
        /// <param name="JobHeaderID">De JobHeader id</param>
        /// <returns>Status met een lijst van documenten. Exception bij een error.</returns>
        Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetDocumentsByJobHeader(string JobHeaderID);

        /// <summary>
        /// Geeft een lijst terug met documenten, vermindert attachments en print.
        /// </summary>
        /// <param name="JobHeaderID">De JobHeader id</param>
        /// <returns>Status met een lijst van documenten. Exception bij een error.</returns>
        Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetNextDocumentsByJobHeader(string JobHeaderID);

        /// <summary>
        /// Contracts are looked up by request and division, not by job header.
        /// </summary>
        Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetContracts(string requestID, string division);

        /// <summary>
        /// Fetches the next page of contracts for the same request and division.
        /// </summary>
        Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetNextContracts(string requestID, string division);

        Task DeleteLocalDocument(Guid documentID);

        /// <summary>
        /// Stores a document offline; isContract decides whether it is listed by request and
        /// division or by job header.
        /// </summary>
        Task SaveLocalDocument(Document document, Guid? requestID, Guid? jobHeader, string division, bool isContract);
        /// <summary>
        /// Attachment bytes are kept locally, linked to their document by documentID.
        /// </summary>
        Task SaveLocalAttachment(byte[] file, string fileName, Guid documentID, Guid attachmentID);
        Task<FSDocument> GetLocalDocument(Guid documentID);
        /// <summary>
        /// All offline documents, without any job header filter.
        /// </summary>
        Task<IEnumerable<DocumentListItem>> GetOfflineDocuments();
        Task<IEnumerable<DocumentListItem>> GetOfflineDocuments(Guid jobHeaderID);
        Task<IEnumerable<DocumentListItem>> GetOfflineContracts(Guid requestID, string division);
        Task<IEnumerable<DBDocumentAttachment>> GetOfflineAttachments(Guid documentID);
    }
}
