/*
 * Stores service documents, contracts and their attachments in the local database, and combines
 * them with lists fetched from the server's REST endpoints. The list methods fetch one server page
 * when the device has internet, then look up the matching local rows so that each item carries its
 * LastDownloaded date. UploadImages is the main path. It records the photos locally, then either
 * uploads them and builds a server document, with steps that depend on the server version, or
 * groups them into local-only documents. Paging uses the shared _fieldServiceDataSource.SkipToken.
 * Progress flows through _progress, which UploadImages sets before it uploads anything.
 */
using System;
using CyveTix.Synergy.Interfaces;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using System.Threading.Tasks;
using System.Collections.Generic;
using CyveTix;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels;
using Xamarin.Essentials;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.DataModels.Services;
using Newtonsoft.Json.Linq;
using System.Linq;
using Calvetro.FieldService.Helpers;
using Utilities = Calvetro.FieldService.Helpers.Utilities;
using TorveDor.Request.DataModels;
using Calvetro.FieldService.DataSources;
using CyveTix.Repositories;
using Newtonsoft.Json;
using System.IO;
using CyveTix.Models;
using CyveTix.App.Helpers;
using Document = TorveDor.Document.Models.Document;
using AttachmentListItem = TorveDor.Document.Models.AttachmentListItem;
using DocumentRepository = TorveDor.Document.Repositories.IDocumentRepository;

namespace Calvetro.FieldService.Repositories
{
    /// <summary>
    /// Implements IUploadProgress so that it can pass itself to the binary uploader and attach the
    /// current uploadText to each progress report.
    /// </summary>
    public class FSDocumentRepository : BaseRepository, IFSDocumentRepository, IUploadProgress
    {

        /// <summary>
        /// Label for the image currently being sent in the one-by-one upload loop; OnProgress pairs
        /// it with every progress value.
        /// </summary>
        private string uploadText;
        /// <summary>
        /// Assigned at the start of each UploadImages call and null before the first one, so
        /// progress updates made earlier do nothing.
        /// </summary>
        private IUploadImagesProgress _progress;

        private ISettings _settings;
        private ISqlDataSource _sqlDataSource;
        private IBinaryDataSource _binaryDataSource;
        private IFieldServiceDataSoure _fieldServiceDataSource;
        private readonly IExternalDataSource _externalDataSource;
        private IApplicationInfo _applicationInfo;
        /// <summary>
        /// Used after a server document is created, to read that document and its attachments back
        /// so they can be stored locally.
        /// </summary>
        private DocumentRepository _documentRepository;

        /// <summary>
        /// When true, UploadImages does not write the main card or the DBAttachment rows, and it
        /// tries the server even if the FieldServiceLocal setting is on; without internet it still
        /// falls through to the local grouping.
        /// </summary>
        public bool IgnoreOnline { get; set; } = false;

        public FSDocumentRepository(
            ISettings settings,
            IApplicationInfo applicationInfo,
            ISqlDataSource sqlDataSource,
            IBinaryDataSource binaryDataSource,
            IFieldServiceDataSoure fieldServiceDataSource,
            DocumentRepository documentRepository,
            IExternalDataSource externalDataSource)
            : base()
        {

            _externalDataSource = externalDataSource;
            _applicationInfo = applicationInfo;
            _settings = settings;
            _sqlDataSource = sqlDataSource;
            _binaryDataSource = binaryDataSource;
            _fieldServiceDataSource = fieldServiceDataSource;
            _documentRepository = documentRepository;

        }

        /// <summary>
        /// Called by the binary uploader while an image is sent; forwards the value together with
        /// the "Uploading Image n of m" text set by the loop.
        /// </summary>
        public void OnProgress(double progress)
        {
            _progress?.UpdateProgress(progress, this.uploadText);
        }

        #region Local Documents

        /// <summary>
        /// Copies a stored row into an FSDocument. Null Body and Subject become empty strings,
        /// DateDownloaded becomes LastDownloaded, and the other fields are copied as they are.
        /// </summary>
        private FSDocument DocumentFromDatabase(DBDocument doc)
        {
            return new FSDocument
            {
                Id = doc.ID,
                DocumentNumber = doc.HID,
                Body = doc.Body ?? string.Empty,
                Subject = doc.Subject ?? string.Empty,
                CreatorId = doc.Creator,
                ModifierId = doc.Modifier,
                CreatorName = doc.CreatorName,
                CreatedDate = doc.CreatedDate,
                ModifierName = doc.ModifierName,
                ModifiedDate = doc.ModifiedDate,
                AccountId = doc.AccountID,
                AccountName = doc.AccountName,
                AttachmentCount = doc.AttachmentCount,
                LastDownloaded = doc.DateDownloaded,
                TypeName = doc.TypeName,
                JobHeaderID = doc.JobHeader,
                RequestID = doc.RequestID,
                Division = doc.Division
            };
        }

        public async Task<FSDocument> GetLocalDocument(Guid documentID)
        {
            // Reads the row by its primary key and maps it with DocumentFromDatabase.
            var doc = await _sqlDataSource.Connection.GetAsync<DBDocument>(documentID);

            return DocumentFromDatabase(doc);
        }

        public async Task DeleteLocalDocument(Guid documentID)
        {
            // Attachment rows are removed by a separate query on DocumentID before the document
            // row itself is deleted by key.
            await _sqlDataSource.Connection.QueryAsync<DBDocumentAttachment>("DELETE FROM DBDocumentAttachment WHERE DocumentID = ?", documentID);
            await _sqlDataSource.Connection.DeleteAsync<DBDocument>(documentID);
        }

        /// <summary>
        /// Wraps the bytes in an attachment row tied to documentID; InsertOrReplace lets a repeated
        /// save with the same key overwrite the earlier row instead of failing.
        /// </summary>
        public async Task SaveLocalAttachment(byte[] file, string fileName, Guid documentID, Guid attachmentID)
        {
            DBDocumentAttachment DBDocumentAttachment = new DBDocumentAttachment()
            {
                AttachmentID = attachmentID,
                DocumentID = documentID,
                FileName = fileName,
                Data = file,
            };

            try
            {
                await _sqlDataSource.Connection.InsertOrReplaceAsync(DBDocumentAttachment);
            }
            catch (Exception ex)
            {
                // The error goes to analytics and is swallowed, so callers cannot tell a failed
                // save from a successful one.
                Utilities.SendExceptionToAnalytics("Error when saving to database DBDocument " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike SaveLocalAttachment, this does not catch errors; a failed insert propagates to
        /// the caller.
        /// </summary>
        public async Task SaveLocalDocument(Document document, Guid? requestID, Guid? jobHeader, string division, bool isContract)
        {
            DBDocument DBDocument = new DBDocument(document, requestID, jobHeader, isContract, division);
            await _sqlDataSource.Connection.InsertOrReplaceAsync(DBDocument);
        }

        /// <summary>
        /// Requests the next page of contracts, appending the stored skip token if there is one.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetNextContracts(string requestID, string division)
        {
            return await GetContracts(requestID, division, true);
        }

        /// <summary>
        /// Requests the first page of contracts; any stored skip token is ignored.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetContracts(string requestID, string division)
        {
            return await GetContracts(requestID, division, false);
        }

        /// <summary>
        /// With no internet the method returns a result whose Data is null and whose Type is left
        /// at its default, not an empty list.
        /// </summary>
        private async Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetContracts(string requestID, string division, bool isNext)
        {

            var result = new RepositoryResult<IEnumerable<DocumentListItem>>();
            List<DocumentListItem> documents = new List<DocumentListItem>();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Filters by request and division and sorts newest first; unlike the document
                // query it sets no $top page size.
                string url = "/services/calvetro.entity.rest.svc/SMSContractOverview/"
                + $"?$filter=(RequestID eq guid'{requestID}' and Division eq '{division}') &$orderby=ModifiedDate desc";

                // The token is read from the shared data source rather than passed in, so contract
                // paging and document paging use the same token.
                if (isNext && _fieldServiceDataSource.SkipToken != null)
                {
                    url += $"&$skiptoken={_fieldServiceDataSource.SkipToken}";
                }

                try
                {

                    var documentsData = await _fieldServiceDataSource.GetListAsync<SVDocument>(url, CancellationTokenSource.Token);

                    if (documentsData != null)
                    {
                        // Local contracts are read once per page. new Guid throws for a requestID
                        // that is not a GUID, and the catch below turns that into WithError.
                        var offlineDocsItems = await GetOfflineContracts(new Guid(requestID), division);

                        foreach (var item in documentsData)
                        {
                            // Matches on ID. When a server contract is also stored locally, its
                            // LastDownloaded date is carried over; otherwise that date stays at
                            // its default.
                            var localDoc = offlineDocsItems.FirstOrDefault(o => o.ID.Equals(item.Id));

                            DocumentListItem documentListItem = new DocumentListItem()
                            {
                                HID = item.Hid,
                                Subject = item.Subject,
                                ID = item.Id,
                                Date = item.ModifiedDate
                            };

                            if (localDoc != null)
                            {
                                documentListItem.LastDownloaded = localDoc.LastDownloaded;
                            }

                            documents.Add(documentListItem);
                        }
                    }

                    // If GetListAsync returned null, Data is an empty list and the result is still
                    // Ok.
                    result.Data = documents;
                    result.Type = RepositoryResultType.Ok;
                }
                catch (Exception e)
                {
                    result.Exception = e;
                    result.Type = RepositoryResultType.WithError;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns every stored attachment row, with its data, for one document.
        /// </summary>
        public async Task<IEnumerable<DBDocumentAttachment>> GetOfflineAttachments(Guid documentID)
        {
            return await _sqlDataSource.Connection.QueryAsync<DBDocumentAttachment>("SELECT * FROM DBDocumentAttachment WHERE DocumentID=?", documentID);
        }

        public async Task<IEnumerable<DocumentListItem>> GetOfflineDocuments()
        {
            var list = new List<DocumentListItem>();
            // Returns all stored documents, contracts included, because this query has no
            // IsContract filter; the most recently downloaded come first.
            foreach (var doc in await _sqlDataSource.Connection.QueryAsync<DBDocument>("SELECT * FROM DBDocument ORDER BY DateDownloaded DESC", false))
            {
                list.Add(new DocumentListItem()
                {
                    Subject = doc.Subject,
                    ID = doc.ID,
                    HID = doc.HID,
                    LastDownloaded = doc.DateDownloaded,
                    Date = doc.ModifiedDate,
                    OffLineDocument = DocumentFromDatabase(doc)
                });
            }

            return list;
        }

        public async Task<IEnumerable<DocumentListItem>> GetOfflineDocuments(Guid jobHeaderID)
        {
            var list = new List<DocumentListItem>();
            // Only non-contract documents of the given job header; GetDocumentsByJobHeader uses
            // this list to fill in LastDownloaded.
            foreach (var doc in await _sqlDataSource.Connection.QueryAsync<DBDocument>("SELECT * FROM DBDocument WHERE JobHeader=? AND IsContract=? ORDER BY DateDownloaded DESC", jobHeaderID, false))
            {
                list.Add(new DocumentListItem()
                {
                    Subject = doc.Subject,
                    ID = doc.ID,
                    HID = doc.HID,
                    LastDownloaded = doc.DateDownloaded,
                    Date = doc.ModifiedDate,
                    OffLineDocument = DocumentFromDatabase(doc)
                });
            }

            return list;
        }

        public async Task<IEnumerable<DocumentListItem>> GetOfflineContracts(Guid requestID, string division)
        {
            var list = new List<DocumentListItem>();
            // Only contracts of the given request and division; GetContracts uses this list to
            // fill in LastDownloaded.
            foreach (var doc in await _sqlDataSource.Connection.QueryAsync<DBDocument>("SELECT * FROM DBDocument WHERE RequestID=? AND Division=? AND IsContract=? ORDER BY DateDownloaded DESC", requestID, division, true))
            {
                list.Add(new DocumentListItem()
                {
                    Subject = doc.Subject,
                    ID = doc.ID,
                    HID = doc.HID,
                    LastDownloaded = doc.DateDownloaded,
                    Date = doc.ModifiedDate,
                    OffLineDocument = DocumentFromDatabase(doc)
                });
            }

            return list;
        }

        #endregion

        #region Documents and Attachments

        public async Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetNextDocumentsByJobHeader(string jobHeaderID)
        {
            // Without a skip token there is no next page: it returns an empty list without calling
            // the server, and Type is left at its default.
            if (string.IsNullOrEmpty(_fieldServiceDataSource.SkipToken))
                return new RepositoryResult<IEnumerable<DocumentListItem>> { Data = new List<DocumentListItem>() };
            return await GetDocumentsByJobHeader(jobHeaderID, true);
        }

        public async Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetDocumentsByJobHeader(string jobHeaderID)
        {
            // Requests the first page; the stored skip token is not appended.
            return await GetDocumentsByJobHeader(jobHeaderID, false);
        }

        private async Task<RepositoryResult<IEnumerable<DocumentListItem>>> GetDocumentsByJobHeader(string jobHeaderID, bool isNext)
        {

            var result = new RepositoryResult<IEnumerable<DocumentListItem>>();
            List<DocumentListItem> documents = new List<DocumentListItem>();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Pages of 20 documents for one job header, newest first.
                string url = $"/services/calvetro.entity.rest.svc/SMSDocumentOverview/"
                + $"?$filter=JobHeaderID eq guid'{jobHeaderID}'"
                + $"&$top={20} "
                + "&$orderby=ModifiedDate desc";

                try
                {

                    // The token is appended only for next-page calls; a first-page call starts
                    // from the top even if a token is stored.
                    if (isNext && _fieldServiceDataSource.SkipToken != null)
                    {
                        url += $"&$skiptoken={_fieldServiceDataSource.SkipToken}";
                    }

                    var documentsData = await _fieldServiceDataSource.GetListAsync<SVDocument>(url, CancellationTokenSource.Token);

                    if (documentsData != null)
                    {
                        // new Guid throws for a jobHeaderID that is not a GUID; the catch below
                        // reports this as WithError.
                        var offlineDocsItems = await GetOfflineDocuments(new Guid(jobHeaderID));

                        foreach (var item in documentsData)
                        {
                            // Copies LastDownloaded from the local copy when one exists, as in
                            // GetContracts.
                            var localDoc = offlineDocsItems.FirstOrDefault(o => o.ID.Equals(item.Id));

                            DocumentListItem documentListItem = new DocumentListItem()
                            {
                                HID = item.Hid,
                                Subject = item.Subject,
                                ID = item.Id,
                                Date = item.ModifiedDate
                            };

                            if (localDoc != null)
                            {
                                documentListItem.LastDownloaded = localDoc.LastDownloaded;
                            }

                            documents.Add(documentListItem);
                        }
                    }

                    result.Data = documents;
                    result.Type = RepositoryResultType.Ok;
                }
                catch (Exception e)
                {
                    result.Type = RepositoryResultType.WithError;
                    result.Exception = e;
                }

            }

            return result;
        }

        private async Task<bool> LinkAttachmentsToDocument(AttachmentLinkPostData postData)
        {
            // Posts the attachment IDs and the document ID as JSON. It returns true whenever the
            // post completes, so a failure shows only as an exception, which UploadImages catches.
            string data = JsonConvert.SerializeObject(postData);
            await _externalDataSource.PostAsync("/api/files/linkAttachments", data, CancellationTokenSource.Token);
            return true;
        }

        private async Task<List<Guid>> UploadMultipleAttachments(List<Models.Attachment> attachments, IUploadProgress progressListener)
        {
            // File names and streams are added in the same order, so position n in each list
            // refers to the same attachment.
            var filenames = new List<string>();
            var streams = new List<Stream>();
            foreach (var attachment in attachments)
            {
                filenames.Add(attachment.FileName);
                streams.Add(new MemoryStream(attachment.Data));
            }

            // Sends all files in one request, with progress reported to progressListener, and
            // returns the IDs the server assigned to them.
            return await _externalDataSource.PostEntityImageDataAsync("/api/files/attachments?entityType=2", filenames, streams, progressListener, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Returns the main card's status flags as Data. Type is Ok, WithWarning or WithError after
        /// a server attempt; Status is Local when the photos were only grouped into local
        /// documents.
        /// </summary>
        public async Task<RepositoryResult<Models.Status>> UploadImages(List<Models.Attachment> attachments, IUploadImagesProgress uploadProgress, IUploadProgress fastProgress, MainCard mainCard)
        {

            var resultStatus = new RepositoryResult<Models.Status>();
            // Online means the FieldServiceLocal setting is off.
            bool online = !_settings.GetBoolValue("FieldServiceLocal");
            _progress = uploadProgress;

            if (!IgnoreOnline)
            {
                // HasPhotos is set and saved before any upload. If the upload fails the stored
                // card still has the flag, because the success paths below clear it only on the
                // in-memory card.
                mainCard.Status |= Models.Status.HasPhotos;
                DBMainCard DBmainCard = new DBMainCard(mainCard);
                DBmainCard.Status = (int)mainCard.Status;
                try
                {
                    await _sqlDataSource.Connection.InsertOrReplaceAsync(DBmainCard);
                }
                catch (Exception ex)
                {
                    Utilities.SendExceptionToAnalytics("Error when saving to database DBMainCard " + ex.Message);
                }

                // A row is stored for each photo, so each one can be deleted on its own once the
                // server confirms it is attached.
                foreach (var attachment in attachments)
                {
                    //save binary attachments (images)
                    await _sqlDataSource.Connection.InsertOrReplaceAsync(new DBAttachment(attachment));
                }
            }

            if (online || IgnoreOnline)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // The first attachment supplies the subject, body, account and service
                        // activity for the whole document; First throws on an empty list, which
                        // ends as WithError.
                        var firstAtt = attachments.First();
                        var count = 0;

                        bool allOk = true;

                        var uploadData = new AttachmentLinkPostData();

                        // Servers at version 267.1 or above take a single batch upload; older
                        // servers get one binary upload per image.
                        if (_applicationInfo.ServerInfo.ServerVersion >= 267.1) // Batch upload
                        {
                            // The IDs the server returns become the attachmentIds that
                            // LinkAttachmentsToDocument sends later.
                            var ids = await UploadMultipleAttachments(attachments, fastProgress);
                            
                            uploadData.attachmentIds = new List<string>();
                            foreach(var id in ids)
                            {
                                uploadData.attachmentIds.Add(id.ToString());
                            }
                        }
                        else // Upload one by one
                        {
                            foreach (var attachment in attachments)
                            {
                                count++;
                                // A fresh MessageID is given to each image; the attach step and
                                // the older UploadImage_Process call use it to refer to the
                                // uploaded data.
                                var attachmentID = Guid.NewGuid();
                                attachment.MessageID = attachmentID;

                                // For the second of five images this reads "Uploading Image 2 of
                                // 5".
                                this.uploadText = String.Format("Uploading Image {0} of {1}", count, attachments.Count);
                                // A failed upload marks the result WithWarning, but the loop goes
                                // on with the rest of the images.
                                if (!await _binaryDataSource.UploadBinaryData(attachmentID, attachment.Data, this, CancellationTokenSource))
                                {
                                    allOk = false;

                                    resultStatus.Type = RepositoryResultType.WithWarning;
                                    resultStatus.Exception = new Exception("Not all images were uploaded");
                                }
                            }
                        }

                        // Servers at version 258.2 or above get a new Document record with the
                        // images attached; older servers get the single UploadImage_Process action
                        // in the else branch.
                        if (this._applicationInfo.ServerInfo.ServerVersion >= 258.2)
                        {
                            
                            if (this._applicationInfo.ServerInfo.ServerVersion >= 267.1)
                            {
                                _progress?.UpdateProgress(85, Translator.TranslateToDo("Attaching images to document"));
                            } else
                            {
                               _progress?.UpdateProgress(50, Translator.TranslateToDo("Creating document"));
                            }
                            
                            // The document type comes from the DocTypeServiceSlip setting: "12"
                            // gives 12, while a missing or non-numeric value leaves 0.
                            var docTypeSetting = _applicationInfo.SynergySettings["DocTypeServiceSlip"];
                            int docType = 0;
                            if (docTypeSetting != null)
                            {
                                int.TryParse(docTypeSetting.Value.ToString(), out docType);
                            }

                            //2. then, create Document record and get new DocumentID 
                            JObject postDataDoc = new JObject();
                            postDataDoc.Add("AssociateID", firstAtt.AccountID);
                            postDataDoc.Add("Subject", firstAtt.Subject ?? "Service Photo");
                            postDataDoc.Add("Type", docType);
                            postDataDoc.Add("Body", firstAtt.Body);
                            postDataDoc.Add("SMSConfigurationID", mainCard.ConfigurationHeaderID);


                            // Creates the Document record; the returned ID is used for linking,
                            // attaching and reading the document back.
                            var result = await _fieldServiceDataSource.PostAsync<SVNewDocumentResult>("/services/calvetro.entity.rest.svc/Document", postDataDoc.ToString(), CancellationTokenSource.Token);
                            resultStatus.ID = new Guid(result.ID);

                            // entityId tells the batch link call which document the uploaded IDs
                            // belong to.
                            uploadData.entityId = result.ID;

                            if (result != null)
                            {
                                if (this._applicationInfo.ServerInfo.ServerVersion >= 267.1) // new batch attach service
                                {
                                    _progress?.UpdateProgress(90, Translator.TranslateToDo("Attaching images to document"));
                                    // LinkAttachmentsToDocument returns true whenever its post
                                    // completes, so the local photo rows are deleted after any
                                    // completed link call.
                                    var linkAttachOk = await LinkAttachmentsToDocument(uploadData);
                                    if (linkAttachOk)
                                    {
                                        //Delete already uploaded attachments
                                        foreach (var photo in attachments)
                                        {
                                            await _sqlDataSource.Connection.DeleteAsync<DBAttachment>(photo.ID);
                                        }
                                    }
                                }
                                else // old way to attach (one by one)
                                {
                                    _progress?.UpdateProgress(50, Translator.TranslateToDo("Attaching images to document"));
                                    // Each image is attached by its MessageID; isNew is false
                                    // here, so SaveAttachmentToDocument adds no IsNewRequest
                                    // field.
                                    foreach (var tempAttachment in attachments)
                                    {
                                        var attachment = tempAttachment;

                                        //3. using DocumentID, MessageId, add DocumentAttachments
                                        var attachRes = await SaveAttachmentToDocument(new Guid(result.ID), attachment.MessageID, attachment.FileName, attachment.Extension, false);

                                        // Only rows whose attach call returned a body are deleted;
                                        // the others stay in the local table.
                                        if (attachRes)
                                        {
                                            //Delete already uploaded attachment
                                            await _sqlDataSource.Connection.DeleteAsync<DBAttachment>(attachment.ID);
                                        }
                                    }
                                }

                                //4. Add DocLink for the Service Slip
                                JObject postDataDocLinks = new JObject();
                                // Links the new document to the service activity of the first
                                // attachment.
                                postDataDocLinks.Add("ServiceActivityID", firstAtt.ServiceActivityID);
                                postDataDocLinks.Add("DocumentID", result.ID);

                                var docLinkResult = await _fieldServiceDataSource.PostAsync<object>("/services/calvetro.entity.rest.svc/SMSServiceActivityDocLinks", postDataDocLinks.ToString(), CancellationTokenSource.Token);

                                // The log message is sent only when the link post returned a body.
                                if (docLinkResult != null)
                                {
                                    string message = "{ \"InputMessage\": { \"Entity\":\"Document\", \"Value\":\"" + result.ID + "\"} }";
                                    await _fieldServiceDataSource.SendBacoAppLogAsync(message);
                                }

                                Guid? requestID = null;
                                Guid? jobHeader = null;
                                string division = "";

                                //5. Get the Document from the server, save it locally and save all attachments of the document
                                Document document = await _documentRepository.GetDocumentAsync(resultStatus.ID);
                                if (mainCard != null)
                                {
                                    // RequestID and JobHeaderID are parsed as GUIDs; a bad value
                                    // throws and ends as WithError.
                                    requestID = new Guid(mainCard.RequestID);
                                    jobHeader = new Guid(mainCard.JobHeaderID);
                                    division = mainCard.Division;

                                    await SaveLocalDocument(document, requestID, jobHeader, division, false);
                                }


                                //6. Get all the attachments for this document and save them locally
                                var attachmentsList = await _documentRepository.GetAttachmentList(resultStatus.ID);
                                // Downloads each attachment of the new document and stores it
                                // under the document ID with the server's attachment ID, so the
                                // document can be opened offline.
                                if (attachmentsList != null && attachmentsList.Count > 0)
                                {
                                    foreach (AttachmentListItem item in attachmentsList)
                                    {
                                        Guid messageID = item.Id;
                                        var attachment = await _documentRepository.GetAttachmentAsync(resultStatus.ID, item.Id, item.AttachmentFileName);
                                        if (attachment != null)
                                        {
                                            await SaveLocalAttachment(attachment, item.AttachmentFileName, resultStatus.ID, messageID);
                                        }
                                    }
                                }
                            }

                            // allOk becomes false only in the one-by-one loop, so on the batch
                            // path the result is Ok once this point is reached.
                            resultStatus.Type = allOk ? RepositoryResultType.Ok : RepositoryResultType.WithWarning;
                            //Clear photos flag
                            mainCard.Status &= ~Models.Status.HasPhotos;
                        }
                        else
                        {
                            // Older servers: only the first attachment is sent, as a blob
                            // reference to the upload above, and only its local row is deleted.
                            _progress?.UpdateProgress(50, Translator.TranslateToDo("Creating document"));

                            //upload SM Service Overview
                            var postData = new JObject();
                            var postDataMessage = new JObject();
                            postDataMessage.Add("Subject", firstAtt.Subject);
                            postDataMessage.Add("Description", firstAtt.Body);
                            postDataMessage.Add("ServiceActivityID", firstAtt.ServiceActivityID);
                            postDataMessage.Add("Filename", firstAtt.FileName);
                            // Uses the MessageID that the one-by-one loop just gave this
                            // attachment.
                            postDataMessage.Add("BlobReference", firstAtt.MessageID);
                            postData.Add("InputMessage", postDataMessage);

                            await _fieldServiceDataSource.ActionPostAsync<SVNewDocumentResult>("/services/calvetro.action.rest.svc/UploadImage_Process", postData.ToString(), CancellationTokenSource.Token);
                            await _sqlDataSource.Connection.DeleteAsync<DBAttachment>(firstAtt.ID);

                            mainCard.Status &= ~Models.Status.HasPhotos;
                            resultStatus.Type = RepositoryResultType.Ok;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception skips the flag clearing at the end of the try, so the
                        // returned status still has HasPhotos.
                        resultStatus.Exception = ex;
                        resultStatus.Type = RepositoryResultType.WithError;
                    }

                    // Data carries the card status after the flag changes; the cleared flag is not
                    // written back to the database here.
                    resultStatus.Data = mainCard.Status;
                    return resultStatus;
                }
            }

            // Local fallback. Consecutive attachments with the same DocumentID form one local
            // document. For IDs A, A, B, document A is saved with 2 attachments when B arrives,
            // and B with 1 after the loop.
            var currentDocId = Guid.Empty;
            var firstAtt2 = new Models.Attachment();
            int attcount = 0;
            foreach (var tempAttachment in attachments)
            {
                var attachment = tempAttachment;

                // An attachment without a DocumentID gets a new one, so each such attachment
                // becomes its own document.
                attachment.DocumentID = attachment.DocumentID ?? Guid.NewGuid();

                // When the ID changes, the run just finished is saved. firstAtt2 holds that run's
                // last attachment, so the document takes its subject, body and account from that
                // attachment.
                if (!currentDocId.Equals( Guid.Empty ) && !currentDocId.Equals(attachment.DocumentID))
                {
                    await this.CreateDocumentFromAttachment(mainCard, firstAtt2, attcount);
                    attcount = 0;             
                }
                attcount += 1;

                firstAtt2 = attachment;
                // DocumentID.Value cannot be null here because the line above fills it in.
                await SaveLocalAttachment(attachment.Data, attachment.FileName, attachment.DocumentID.Value, attachment.ID);
                currentDocId = attachment.DocumentID.Value;
            }

            // Runs for the last group, if the loop saw any attachment.
            if (attcount > 0)
            {
                await this.CreateDocumentFromAttachment(mainCard, firstAtt2, attcount);
            }

            // Status Local marks that nothing reached the server; Type keeps its default.
            resultStatus.Status = RepositoryResultStatus.Local;


            resultStatus.Data = mainCard.Status;
            return resultStatus;
        }

        /// <summary>
        /// Builds an "OfflinePhoto" document from the group's last attachment, with the current
        /// user as creator and attcount as the attachment count, saves it as a non-contract, and
        /// returns it.
        /// </summary>
        private async Task<FSDocument> CreateDocumentFromAttachment(MainCard mainCard, Models.Attachment lastAttachment, int attcount)
        {
            var doc = new FSDocument();
            doc.Id = lastAttachment.DocumentID.Value;
            doc.Subject = lastAttachment.Subject;
            doc.Body = lastAttachment.Body;

            doc.CreatorId = _applicationInfo.UserInfo.ResourceId;
            doc.CreatorName = _applicationInfo.UserInfo.FullName;
            doc.AccountName = mainCard.AccountName;
            doc.CreatedDate = DateTime.Now;
            doc.ModifiedDate = DateTime.Now;
            doc.AttachmentCount = attcount;
            // Guid.Parse throws for an AccountID that is not a GUID. The local path in
            // UploadImages has no try, so the exception reaches its caller.
            doc.AccountId = Guid.Parse(lastAttachment.AccountID);
            doc.TypeName = "OfflinePhoto";
            // Saved with InsertOrReplace, so A, B, A produces a second document A that replaces
            // the first, with an attachment count of 1.
            await SaveLocalDocument(doc, doc.Id, Guid.Parse(mainCard.JobHeaderID), mainCard.Division, false);
            
            return doc;
        }

        private async Task<bool> SaveAttachmentToDocument(Guid documentId, Guid messageId, string fileName, string extension, bool isNew)
        {
            var extra = "";
            var version = _applicationInfo.ServerInfo.ServerVersion;
            // IsNewRequest is added only for new requests on versions 256.2 or above, or from
            // 255.3 up to but not including 256.0. For example, 255.5 gets it and 256.1 does not.
            if (isNew)
            {
                if (version >= 256.2 || (version >= 255.3 && version < 256.0))
                {
                    extra = ", \"IsNewRequest\":\"true\"";
                }
            }

            // The JSON is built by hand from the GUIDs with any braces removed, the file name and
            // the extension; none of these values are escaped.
            var result = await _fieldServiceDataSource.PostAsync<CyveTix.DataSources.DataModels.AttachmentListItemData>("/services/calvetro.entity.rest.svc/DocumentAttachment",
                    "{ \"MessageID\": \"" + messageId.ToString().Replace("{", "").Replace("}", "") + "\", \"DocumentID\":\"" + documentId.ToString().Replace("{", "").Replace("}", "") + "\",\"AttachmentFileName\":\"" + fileName + "\", \"AttachmentFileExtension\":\"" + extension + "\"" + extra + "}",
                    CancellationTokenSource.Token);
            // Reports success when the server returned a body.
            return result != null;
        }
        #endregion

		
	}
}
