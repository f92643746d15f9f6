/*
 * Drives the attachment repository against two in-memory data sources. One keeps every binary
 * upload pending, along with its cancellation source, until a test completes or fails it. The
 * other records each endpoint it is called with and answers with a fresh id. Each test starts a
 * repository call, then completes, fails or cancels the pending upload from outside, and checks
 * what the repository returns or cancels. xUnit builds a new class instance per test, so the
 * dictionaries and the endpoint list start empty every time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using Xunit;

namespace TorveDor.Document.Tests;

public class AttachmentRepositoryTests
{
    /// <summary>
    /// Holds each upload open until the test answers it, keeping the cancellation source it got.
    /// </summary>
    private class PendingBinaryDataSource : IBinaryDataSource
    {
        /// <summary>
        /// Keyed by message id; a second upload with the same id replaces the earlier source.
        /// </summary>
        public Dictionary<Guid, CancellationTokenSource> Tokens { get; } = new Dictionary<Guid, CancellationTokenSource>();
        public Dictionary<Guid, TaskCompletionSource<bool>> Uploads { get; } = new Dictionary<Guid, TaskCompletionSource<bool>>();

        /// <summary>
        /// Returns the pending task without finishing it, so the repository's await stays open
        /// until the test calls SetResult or SetException on the entry stored under messageId.
        /// </summary>
        public Task<bool> UploadBinaryData(Guid messageId, byte[] binaryData, IUploadProgress progressListener, CancellationTokenSource tokenSource)
        {
            Tokens[messageId] = tokenSource;
            Uploads[messageId] = new TaskCompletionSource<bool>();
            return Uploads[messageId].Task;
        }

        public Task<bool> UploadBinaryData(Guid messageId, string stringData, CancellationTokenSource tokenSource) => throw new NotSupportedException();
        public Task<string> RetrieveBinaryData(Guid messageId, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<byte[]> RetrieveBinaryDataFile(Guid messageId, CancellationToken cancellationToken) => throw new NotSupportedException();
    }

    private class RecordingExternalDataSource : IExternalDataSource
    {
        /// <summary>
        /// Kept in call order, so index 0 is the first request the repository made.
        /// </summary>
        public List<string> Endpoints { get; } = new List<string>();

        /// <summary>
        /// Records the endpoint and reports one new id, whatever files are passed.
        /// </summary>
        public Task<List<Guid>> PostEntityImageDataAsync(string endPoint, List<string> fileNames, List<Stream> files, IUploadProgress progressListener, CancellationToken cancellationToken)
        {
            Endpoints.Add(endPoint);
            return Task.FromResult(new List<Guid> { Guid.NewGuid() });
        }

        public Task PostAsync(string endPoint, string postData, CancellationToken cancellationToken)
        {
            // Joins endpoint and body with a space so one string shows both.
            Endpoints.Add(endPoint + " " + postData);
            return Task.CompletedTask;
        }

        public Task<T> GetEntityAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task<T> GetListAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task<T> PostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task<Guid> PostImageDataAsync(string endPoint, string fileName, Stream stream, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<Guid> PostImageDataAsync(string endPoint, string fileName, byte[] fileData, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<byte[]> GetFileAsync(string endpoint, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<bool> PostSingleImageDataAsync(string endPoint, string fileName, Stream file, IUploadProgress progressListener, CancellationToken cancellationToken) => throw new NotSupportedException();
    }

    /// <summary>
    /// The repository built in the constructor gets these same instances, so the tests inspect
    /// exactly the objects it calls.
    /// </summary>
    private readonly PendingBinaryDataSource _binary = new PendingBinaryDataSource();
    private readonly RecordingExternalDataSource _external = new RecordingExternalDataSource();
    private readonly AttachmentRepository _repository;

    public AttachmentRepositoryTests()
    {
        _repository = new AttachmentRepository(_binary, _external);
    }

    /// <summary>
    /// A one-byte attachment whose MessageID matches the id it is uploaded under.
    /// </summary>
    private static Attachment Photo(Guid id) => new Attachment { MessageID = id, FileName = "photo.jpg", Extension = "jpg", Data = new byte[] { 1 } };

    [Fact]
    public async Task CancellingOneUploadLeavesTheOthersRunning()
    {
        Guid first = Guid.NewGuid(), second = Guid.NewGuid();
        // Both uploads start without awaiting, yet the dictionaries already hold their entries a
        // few lines down, so UploadAttachment reaches the data source before it first yields.
        var firstUpload = _repository.UploadAttachment(Photo(first), first);
        var secondUpload = _repository.UploadAttachment(Photo(second), second);

        // Cancel takes a message id and touches only that upload's cancellation source.
        _repository.Cancel(first);

        Assert.True(_binary.Tokens[first].IsCancellationRequested);
        Assert.False(_binary.Tokens[second].IsCancellationRequested);
        // Only the second upload is completed; the first task's source is never set, so that task
        // stays unfinished even after cancellation.
        _binary.Uploads[second].SetResult(true);
        var uploaded = await secondUpload;
        // On success the repository hands back an attachment carrying the message id and file name
        // it was given.
        Assert.Equal(second, uploaded.MessageID);
        Assert.Equal("photo.jpg", uploaded.FileName);
        Assert.False(firstUpload.IsCompleted);
    }

    [Fact]
    public async Task AFailedOrBrokenUploadGivesNoAttachment()
    {
        Guid refused = Guid.NewGuid(), broken = Guid.NewGuid();
        var refusedUpload = _repository.UploadAttachment(Photo(refused), refused);
        var brokenUpload = _repository.UploadAttachment(Photo(broken), broken);

        // A false reply and a thrown IOException both end as a null attachment rather than an
        // exception out of the await.
        _binary.Uploads[refused].SetResult(false);
        _binary.Uploads[broken].SetException(new IOException("connection reset"));

        Assert.Null(await refusedUpload);
        Assert.Null(await brokenUpload);
    }

    [Fact]
    public async Task UploadsNameTheDocumentOnlyWhenThereIsOne()
    {
        var documentId = Guid.NewGuid();

        // Without a document id the endpoint carries only the entity type; with one, "&entityid="
        // and the id are appended, as the two asserts below compare.
        await _repository.UploadMultipleAttachments(new List<string> { "a.pdf" }, new List<Stream> { new MemoryStream() }, null, null);
        await _repository.UploadMultipleAttachments(new List<string> { "a.pdf" }, new List<Stream> { new MemoryStream() }, documentId, null);

        Assert.Equal("/api/files/attachments?entityType=2", _external.Endpoints[0]);
        Assert.Equal("/api/files/attachments?entityType=2&entityid=" + documentId, _external.Endpoints[1]);
    }
}
