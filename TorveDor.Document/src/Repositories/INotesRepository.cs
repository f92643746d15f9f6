/*
 * Declares the note store's operations: getting, listing, saving and deleting a note, recording
 * that a note was opened, and listing, reading, linking and unlinking its attachments. All but one
 * return tasks.
 */
using System;
using CyveTix.Repositories;
using TorveDor.Document.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveDor.Document.Repositories
{
    public interface INotesRepository : IBaseRepository
    {
        Task<Models.Document> GetNote(Guid documentId);
        /// <summary>
        /// Both parameters have defaults, so a plain call lists notes with isNext false and no
        /// query.
        /// </summary>
        Task<List<DocumentListItem>> GetNotes(bool isNext = false, string query = null);
        Task<Models.Document> SaveNote(Models.Document document);
        Task<bool> DeleteNote(Guid documentId);
        /// <summary>
        /// Returns void, so callers get no task to await or result to check.
        /// </summary>
        void RegisterNoteOpened(Guid noteId);
        Task<List<AttachmentListItem>> GetAttachmentList(Guid noteId);
        Task<byte[]> GetAttachmentAsync(Guid documentId, Guid attachmentId, string fileName);
        Task<bool> LinkAttachment(Guid documentId, Guid messageId, string fileName, string extension);
        Task<bool> UnlinkAttachment(Guid attachmentId);
    }
}
