/*
 * Repository contract for documents: creating, fetching, saving and deleting them, and managing
 * their attachments. List and search calls come in pairs, a first call and a Next call with the
 * same parameters. Lists can be narrowed by one entity filter and a document type, by several
 * filters with a sort direction, or by an opportunity id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Repositories;
using TorveDor.Document.Models;

namespace TorveDor.Document.Repositories
{
    using Document = TorveDor.Document.Models.Document;

    public interface IDocumentRepository : IEntityRepository, IBaseRepository
    {
        Task<bool> DeleteDocument(Guid documentId);
        Task<List<DocumentType>> GetDocumentTypeList();

        Task<Document> SaveDocument(Document document);
        /// <summary>
        /// Takes an int document type id, such as DocumentConstants.NotesDocumentType, and returns
        /// a new document.
        /// </summary>
        Task<Document> OpenNewDocument(int documentType);

        Task<Document> GetDocumentAsync(Guid documentId);

        Task<List<DocumentListItem>> GetRecentDocuments();
        Task<List<DocumentListItem>> GetNextRecentDocuments();
        Task<List<AttachmentListItem>> GetAttachmentList(Guid documentId);
        Task<bool> LinkAttachment(Guid documentId, Guid messageId, string fileName, string extension);
        Task<bool> UnlinkAttachment(Guid attachmentId);
        /// <summary>
        /// In this single-filter overload, documentTypeId is nullable.
        /// </summary>
        Task<List<DocumentListItem>> GetDocumentsAsync(SortingOption sortingOption, IFilter entityFilter,
            int? documentTypeId);
        Task<List<DocumentListItem>> GetNextDocumentsAsync(SortingOption sortingOption, IFilter entityFilter,
            int? documentTypeId);
        Task<List<DocumentListItem>> SearchDocumentsAsync(string query, bool useMy, IFilter entityFilter);
        Task<List<DocumentListItem>> SearchNextDocumentsAsync(string query, bool useMy, IFilter entityFilter);

        /// <summary>
        /// This overload takes a list of filters and an explicit sort direction instead of one
        /// filter and a type id.
        /// </summary>
        Task<List<DocumentListItem>> GetDocumentsAsync(SortingOption sortingOption, bool isDescending,
            List<IFilter> filters);
        Task<List<DocumentListItem>> GetNextDocumentsAsync(SortingOption sortingOption, bool isDescending,
            List<IFilter> filters);
        Task<List<DocumentListItem>> SearchDocumentsAsync(string query, SortingOption sortingOption,
            bool isDescending, List<IFilter> filters);
        Task<List<DocumentListItem>> SearchNextDocumentsAsync(string query, SortingOption sortingOption,
            bool isDescending,
            List<IFilter> filters);

        /// <summary>
        /// Returns the attachment content as bytes; the file name is passed along with both ids.
        /// </summary>
        Task<byte[]> GetAttachmentAsync(Guid documentId, Guid attachmentId, string fileName);
        /// <summary>
        /// Takes the document id as a string rather than a Guid, and returns nothing to await.
        /// </summary>
        void RegisterDocumentOpened(string documentId);
        string GetDocumentUrl(Guid documentId);
        /// <summary>
        /// Both arguments default to null, so it can be called with none.
        /// </summary>
        Task<List<DocumentSummaryListItem>> GetSummaryList(string entityName = null, string entityValue = null);
        Task<AttachmentListItem> GetFirstAttachmentListItemAsync(Guid documentId);
        Task<Document> DoAction(Guid documentID, int documentType, string name, IEnumerable<IDocumentProperty> properties);
        Task<List<DocumentListItem>> GetOpportunityDocumentsAsync(int opportunityId);
        Task<List<DocumentListItem>> GetNextOpportunityDocumentsAsync(int opportunityId);
        Task<List<DocumentListItem>> SearchOpportunityDocumentsAsync(string query, int opportunityId);
        Task<List<DocumentListItem>> SearchNextOpportunityDocumentsAsync(string query, int opportunityId);
    }
}
