/*
 * Uploads attachments and links them to documents through two data sources. Single uploads go to
 * the binary source, while multi-file uploads and linking are posted to the external source as API
 * calls. An upload started with an identifier gets its own cancellation source, kept in a map
 * under that identifier, so a newer upload with the same identifier cancels the older one.
 * Cancel() with no argument cancels every tracked upload before running the base cancellation, and
 * all other calls use the shared CancellationTokenSource from the base repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Repositories;
using TorveDor.Document.DataModels;
using TorveDor.Document.Models;
using Newtonsoft.Json;

namespace TorveDor.Document.Repositories
{
    public class AttachmentRepository : BaseRepository, IAttachmentRepository
    {
        private readonly IExternalDataSource _externalDataSource;
        private readonly IBinaryDataSource _binaryDataSource;
        /// <summary>
        /// Holds at most one cancellation source per identifier; an entry is removed when it is
        /// cancelled or when its upload finishes normally.
        /// </summary>
        private readonly Dictionary<Guid, CancellationTokenSource> _cancellationTokens =
            new Dictionary<Guid, CancellationTokenSource>();

        #region =====     Constructors     =====

        public AttachmentRepository(IBinaryDataSource binaryDataSource, IExternalDataSource externalDataSource)
        {
            _externalDataSource = externalDataSource;
            _binaryDataSource = binaryDataSource;
        }

        #endregion

        #region =====     METHODS     =====

        public override void Cancel()
        {
            foreach (var cancellationTokenSource in _cancellationTokens)
            {
                cancellationTokenSource.Value.Cancel();
            }
            _cancellationTokens.Clear();
            base.Cancel();
        }

        public void Cancel(Guid identifier)
        {
            CancelToken(identifier);
        }

        public async Task<bool> LinkAttachmentsToDocument(AttachmentLinkPostData postData)
        {
            string jsonString =
                JsonConvert.SerializeObject(postData);

            await _externalDataSource.PostAsync("/api/files/linkAttachments", jsonString, CancellationTokenSource.Token);

            // Returns true once the post completes; anything PostAsync throws is not caught here
            // and reaches the caller.
            return true;
        }


        public async Task<List<Guid>> UploadMultipleAttachments(List<string> fileNames, List<Stream> files, Guid? documentId, IUploadProgress progressListener)
        {
            // With no document id the query is only entityType=2; with an id g it becomes
            // entityType=2&entityid=g.
            string documentParameter = string.Empty;

            if (documentId != null)
            {
                documentParameter = $"&entityid={documentId.Value}";
            }

            return await _externalDataSource.PostEntityImageDataAsync("/api/files/attachments?entityType=2" + documentParameter, fileNames, files, progressListener, CancellationTokenSource.Token);
        }

        public async Task<Attachment> UploadAttachment(Attachment attachment)
        {
            // An empty MessageID gets a fresh Guid, which is then returned on the result
            // attachment.
            var attachmentID = attachment.MessageID == Guid.Empty ? Guid.NewGuid() : attachment.MessageID;

            // A false result from the binary source yields null rather than an exception.
            if (!await _binaryDataSource.UploadBinaryData(attachmentID, attachment.Data, null, CancellationTokenSource))
            {
                return null;
            }

            return new Attachment
            {
                MessageID = attachmentID,
                Extension = attachment.Extension,
                FileName = attachment.FileName
            };
        }

        public async Task<Attachment> UploadAttachment(Attachment attachment, Guid identifier)
        {
            //cancel any reqeust using this identifier
            CancelToken(identifier);

            //add token to list
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // Add would throw on a duplicate key, but the CancelToken call above has already
            // removed any entry for this identifier.
            _cancellationTokens.Add(identifier, cancellationTokenSource);

            var attachmentID = attachment.MessageID == Guid.Empty ? Guid.NewGuid() : attachment.MessageID;

            try
            {
                bool uploaded = await _binaryDataSource.UploadBinaryData(attachmentID, attachment.Data, null, cancellationTokenSource);

                // Removes the finished upload's entry so the map does not grow, unless a newer
                // upload has since taken this identifier.
                if (_cancellationTokens.TryGetValue(identifier, out var currentSource) && currentSource == cancellationTokenSource)
                {
                    _cancellationTokens.Remove(identifier);
                }

                if (!uploaded)
                {
                    return null;
                }

                return new Attachment
                {
                    MessageID = attachmentID,
                    Extension = attachment.Extension,
                    FileName = attachment.FileName
                };
            }
            catch (Exception)
            {
                // Any exception from the upload yields null; on this path the map entry stays
                // until the identifier is cancelled or reused.
                return null;
            }

        }

        /// <summary>
        /// Cancels and forgets the source for one identifier; an unknown identifier is ignored.
        /// </summary>
        private void CancelToken(Guid identifier)
        {
            if (_cancellationTokens.ContainsKey(identifier))
            {
                _cancellationTokens[identifier]?.Cancel();
                _cancellationTokens.Remove(identifier);
            }
        }

        #endregion
    }
}
