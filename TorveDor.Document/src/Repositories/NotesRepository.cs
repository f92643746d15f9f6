/*
 * Reads, lists, saves and deletes note documents through a Synergy data source. It builds
 * endpoints for the Document entity service and maps between the wire data types and app models.
 * Listing and saving are tied to the signed-in user's resource id and the notes document type.
 * Attachment calls go straight to the document repository. Paging relies on a skip token kept per
 * instance, so GetNotes must first be called without isNext and then with it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using TorveDor.Document.Constants;
using TorveDor.Document.DataModels;
using TorveDor.Document.Models;

namespace TorveDor.Document.Repositories
{
    public class NotesRepository : BaseRepository, INotesRepository {

        private readonly ISynergyDataSource _dataSource;

        private string _skipToken;
        private readonly IApplicationInfo _applicationInfo;
        private readonly IDocumentRepository _documentRepository;
        public NotesRepository(ISynergyDataSource dataSource, IApplicationInfo applicationInfo, IDocumentRepository documentRepository) {
            _applicationInfo = applicationInfo;
            _documentRepository = documentRepository;
            _dataSource = dataSource;
        }

        /// <summary>
        /// Filters the Document entity by ID and maps the single result. A null result from the
        /// data source comes back as a null Document.
        /// </summary>
        public async Task<Models.Document> GetNote(Guid documentId) {
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document") {
                Filters = new List<IFilter> {
                    new GuidFilter("ID", documentId)
                }
            };

            var data = await _dataSource.GetEntityAsync<NoteData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            return ConvertToDocument(data);
        }
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its outcome. Every exception
        /// raised by the send is caught inside.
        /// </summary>
        public async void RegisterNoteOpened(Guid noteId)
        {
            // In this composite format string the doubled braces become literal braces and {0}
            // takes the note id, giving { "InputMessage": { "Entity":"Document", "Value":"<id>"}
            // }.
            string registerBody = @"{{ ""InputMessage"": {{ ""Entity"":""Document"", ""Value"":""{0}""}} }}";

            registerBody = string.Format(registerBody, noteId);

            try
            {
                await _dataSource.SendBacoAppLogAsync(registerBody);
            }
            catch (Exception)
            {
                // Logging the open is best effort, so a failed log call is ignored.
            }
        }

        /// <summary>
        /// This method and the next three add nothing of their own and return the document
        /// repository's task unchanged.
        /// </summary>
        public Task<List<AttachmentListItem>> GetAttachmentList(Guid documentId) {
            return _documentRepository.GetAttachmentList(documentId);
        }

        public Task<byte[]> GetAttachmentAsync(Guid noteId, Guid attachmentId, string fileName) {
            return _documentRepository.GetAttachmentAsync(noteId, attachmentId, fileName);
        }

        public Task<bool> LinkAttachment(Guid noteId, Guid messageId, string fileName, string extension) {
            return _documentRepository.LinkAttachment(noteId, messageId, fileName, extension);
        }
        public Task<bool> UnlinkAttachment(Guid attachmentId)
        {
            return _documentRepository.UnlinkAttachment(attachmentId);
        }

        public async Task<List<DocumentListItem>> GetNotes(bool isNext=false, string query=null) {
            var creatorId =  _applicationInfo.UserInfo.ResourceId;
            // Requests pages of 20 notes, most recently modified first, with only the listed
            // columns. When isNext is false, the empty skip token restarts at the first page. When
            // it is true, the request continues from the token saved by the previous call on this
            // instance.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Top = 20,
                SkipToken = isNext ? _skipToken : string.Empty,
                Select = new List<string>
                {
                    "ID",
                    "Subject",
                    "ModifiedDate", 
                    "TypeName",
                    "AttachmentCount",
                    "IsEmail",
                    "CreatedDate"
                },
                Filters = new List<IFilter> {
                    new IntegerFilter("Type", DocumentConstants.NotesDocumentType),
                    new StringFilter("and", "Creator", creatorId.ToString())
                },
                OrderBy = "ModifiedDate desc"
            };

            if (query != null)
            {
                // A non-null query adds a Subject substring filter. Single quotes are doubled so
                // the text stays one quoted literal; for example, O'Neil becomes 'O''Neil'. An
                // empty string still adds the filter.
                endpointBuilder.Filters.Add(new BoolFilter("and", "substringof('"+query.Replace("'", "''")+"', Subject)", true));
            }

            var dataList = await _dataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // Read only after the list call completes, because the data source's SkipToken
            // reflects its latest request, and it replaces the stored token.
            _skipToken = _dataSource.SkipToken;

            return ConvertToDocumentList(dataList);
        }

        public async Task<bool> DeleteNote(Guid documentId) {
            // In the interpolated string, {{ and }} are literal braces around the id, so the key
            // segment reads Document(guid'{id}').
            var endpointBuilder = new EndpointBuilder($"/services/calvetro.entity.rest.svc/Document(guid'{{{documentId}}}')");
            return await _dataSource.DeleteAsync(endpointBuilder.Build(), CancellationTokenSource.Token);
        }

        /// <summary>
        /// The document must not be null, because ConvertToData would return null and ToString
        /// would then be called on null. The caller gets the service's response mapped to a
        /// Document.
        /// </summary>
        public async Task<Models.Document> SaveNote(Models.Document document) {
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document");
            var postData = ConvertToData(document);

            var noteData = await _dataSource.PostAsync<NoteData>(endpointBuilder.Build(), postData.ToString(), CancellationTokenSource.Token);
            return ConvertToDocument(noteData);
        }

        /// <summary>
        /// A null list from the data source yields an empty list, so callers need not check for
        /// null.
        /// </summary>
        private List<DocumentListItem> ConvertToDocumentList(List<DocumentListItemData> data)
        {
            var documents = new List<DocumentListItem>();
            if (data != null)
            {
                foreach (DocumentListItemData documentData in data)
                {
                    DocumentListItem document = new DocumentListItem();
                    document.Id = documentData.ID;
                    document.IsEmail = documentData.IsEmail;
                    document.ModifiedDate = documentData.ModifiedDate;
                    document.CreatedDate = documentData.CreatedDate;
                    document.AttachmentCount = documentData.AttachmentCount;
                    document.Subject = documentData.Subject;
                    document.TypeName = documentData.TypeName;
                    documents.Add(document);
                }
            }
            return documents;
        }
        private Models.Document ConvertToDocument(NoteData data)
        {
            if (data != null)
            {
                // Creator and Modifier arrive as strings. A value that does not parse as an int,
                // such as null or empty, leaves the id at 0.
                int.TryParse(data.Creator, out int creatorID);
                int.TryParse(data.Modifier, out int modifierID);

                return new Models.Document
                {
                    AttachmentCount = data.AttachmentCount,
                    Id = data.ID,
                    ModifiedDate = data.ModifiedDate,
                    ModifierId = modifierID,
                    ModifierName = data.ModifierName,
                    Subject = data.Subject,
                    CreatedDate = data.CreatedDate,
                    CreatorName = data.CreatorName,
                    CreatorId = creatorID,
                    SecurityLevel = data.SecurityLevel,
                    TypeName = data.TypeName,
                    IsEmail = data.IsEmail,
                    Body = data.Body
                };
            }

            return null;
        }

        private NoteData ConvertToData(Models.Document document)
        {
            if (document != null)
            {
                // Creator is always the signed-in user's resource id rather than
                // document.CreatorId. SecurityLevel and Type are fixed values, whatever the
                // document holds.
                return new NoteData
                {
                    AttachmentCount = document.AttachmentCount,
                    ModifiedDate = document.ModifiedDate,
                    Modifier = document.ModifierId.ToString(),
                    ModifierName = document.ModifierName,
                    CreatedDate = document.CreatedDate,
                    CreatorName = document.CreatorName,
                    Creator = _applicationInfo.UserInfo.ResourceId.ToString(),
                    ID = document.Id,
                    Subject = document.Subject,
                    SecurityLevel = 100,
                    Type = DocumentConstants.NotesDocumentType,
                    Body = document.Body,
                    TypeName = document.TypeName,
                    IsEmail = document.IsEmail
                };
            }

            return null;
        }
    }
}
