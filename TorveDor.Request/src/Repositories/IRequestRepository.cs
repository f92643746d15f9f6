/*
 * Main request data contract, combining IEntityRepository and IBaseRepository. It covers loading,
 * creating, submitting, saving and acting on requests, and listing them by inbox, type, entity,
 * search or opportunity. It also handles remarks and attachments, along with summary and type
 * lists. Many list calls come in pairs, where the second carries a Next prefix and the same
 * parameters. Attachment and signature uploads return Guid ids, while SaveAttachmentToRequest and
 * SaveSignatureToRequest take a message Guid plus a file name and extension.
 */
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Repositories;
using TorveDor.Request.DataModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace TorveDor.Request.Repositories
{
    public interface IRequestRepository : IEntityRepository, IBaseRepository
    {
        Task<List<RequestListItem>> GetRecentRequests();
        Task<Models.Request> GetRequest(Guid requestId);
        Task<RequestListItem> GetRequestByNumberString(string query);
        Task<Models.Request> GetNewRequest(int requestType);
        Task<Models.Request> SubmitRequest(int requestType, IEnumerable<IRequestProperty> requestProperties);
        Task<Models.Request> SaveRequest(Guid requestId, IEnumerable<IRequestProperty> requestProperties);
        /// <summary>
        /// requestProperties defaults to null, so an action can be requested without passing any
        /// properties.
        /// </summary>
        Task<Models.Request> DoAction(Guid requestId, string action, string actionId, IEnumerable<IRequestProperty> requestProperties = null);
        /// <summary>
        /// Only sortingOption and isDescending are required; when omitted, requestTypes is null,
        /// both flags are false and action is 0.
        /// </summary>
        Task<List<RequestListItem>> GetInbox(SortingOption sortingOption, bool isDescending, List<int> requestTypes = null, bool onlyUnread = false, bool overDueOnly = false, int action = 0);
        /// <summary>
        /// involvement is nullable and both filter strings default to empty, so a call can omit the
        /// entity filter entirely.
        /// </summary>
        Task<List<RequestListItem>> GetRequestListForRequestType(int requestType, Involvement? involvement, string filterEntity = "", string filterValue = "");
        Task<List<RequestListItem>> GetNextRequestListForRequestType(int requestType, Involvement? involvement, string filterEntity = "", string filterValue = "");
        Task<List<RequestListItem>> GetRequestListForEntity(SortingOption sortingOption, string filterEntity, string filterValue, Involvement? involvement);
        Task<List<RequestListItem>> GetNextRequestListForEntity(SortingOption sortingOption, string filterEntity, string filterValue, Involvement? involvement);
        Task<string> GetRemarks(Guid messageId);
        /// <summary>
        /// The result is a nullable Guid, so a caller has to handle a null id from the upload.
        /// </summary>
        Task<Guid?> UploadRemarks(string result);
        Task<Models.Request> SaveRemarksToRequest(Guid currentRequestId, IRequestProperty remarksProperty);
        /// <summary>
        /// filterSalesRequests is required; involvement defaults to null and the two filter strings
        /// default to empty.
        /// </summary>
        Task<List<RequestTypeCategory>> GetRequestSummaryList(bool filterSalesRequests, Involvement? involvement = null, string filterEntity = "", string filter = "");
        Task<int> GetUnreadCount();
        Task<IEnumerable<AttachmentListItem>> GetAttachmentListAsync(Guid requestId);
        Task<bool> DeleteAttachment(Guid attachmentId);
        Task<byte[]> GetAttachmentAsync(Guid documentId, Guid attachmentId, string fileName);
        /// <summary>
        /// Takes a stream and a progress listener; the returned Guid is nullable and needs checking
        /// before use.
        /// </summary>
        Task<Guid?> UploadAttachment(Stream fileStream, IUploadProgress progressListener);
        /// <summary>
        /// isNew defaults to false here, while SaveSignatureToRequest requires it explicitly.
        /// </summary>
        Task<AttachmentListItem> SaveAttachmentToRequest(Guid requestId, Guid messageId, string fileName, string extension, bool isNew = false);
        Task<Models.Request> CreateDraftRequest(int requestType, IEnumerable<IRequestProperty> requestProperties);
        /// <summary>
        /// The only member here that returns void, and it takes the id as a string rather than a
        /// Guid.
        /// </summary>
        void RegisterRequestOpened(string id);
        Task<List<RequestListItem>> SearchRequests(string query, string filterEntity, string filterValue);
        Task<List<RequestListItem>> SearchNextRequests(string query, string filterEntity, string filterValue);
        Task<List<RequestTypeCategory>> GetRequestTypeList(RequestTypeListMode mode);
        Task<List<RequestTypeCategory>> GetRecentRequestTypeList(RequestTypeListMode mode);
        Task<bool> RemoveFromWorkflow(Guid requestId, Guid taskId);
        Task<bool> LinkAttachmentsToRequest(AttachmentLinkPostData postData);
        /// <summary>
        /// File names and streams arrive as two separate lists rather than as pairs, and requestId
        /// may be null.
        /// </summary>
        Task<List<Guid>> UploadMultipleAttachments(List<string> fileNames, List<Stream> files, Guid? requestId, IUploadProgress progressListener);
        /// <summary>
        /// Uploads a single stream yet returns a list of Guids, the same shape as
        /// UploadMultipleAttachments.
        /// </summary>
        Task<List<Guid>> UploadSignature(string fileName, Stream file, Guid? requestId, IUploadProgress progressListener);
        Task<AttachmentListItem> GetSignatureAsync(Guid requestId);
        Task<AttachmentListItem> SaveSignatureToRequest(Guid requestId, Guid messageId, string fileName, string extension, bool isNew);

        //Opportunity related
        Task<List<RequestListItem>> GetOpportunityRequestsAsync(int opportunityId);
        Task<List<RequestListItem>> GetNextOpportunityRequestsAsync(int opportunityId);

        Task<List<RequestListItem>> SearchOpportunityRequestsAsync(string query, int opportunityId);
        Task<List<RequestListItem>> SearchNextOpportunityRequestsAsync(string query, int opportunityId);
        /// <summary>
        /// GetOpportunityLogRequests has no Next counterpart in this interface.
        /// </summary>
        Task<List<RequestListItem>> GetOpportunityLogRequests(int opportunityId);
    }
}
