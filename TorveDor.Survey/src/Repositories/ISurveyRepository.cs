/*
 * Repository contract for surveys, built on the base repository. It reads and saves survey
 * questions, responses and headers, and looks up groups, types, requests and free field numbers.
 * It also searches surveys and items, and manages attachments by listing, downloading, uploading,
 * linking them to a question and deleting them. Every member returns a task.
 */
using System;
using CyveTix.DataSources.DataModels;
using TorveDor.Request.Models;
using DryIoc;
using CyveTix.App;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using TorveDor.Survey.Models;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyveTix;
using CyveTix.App.Controls.ViewModels;
using CyveTix.Repositories;
using TorveDor.Survey.DataSources;


namespace TorveDor.Survey.Repositories
{
    public interface ISurveyRepository : IBaseRepository
    {
        /// <summary>
        /// Overloaded; the second form also takes a survey group code.
        /// </summary>
        Task<List<SurveyQuestion>> GetSurveyQA(string surveyHeaderID);

        Task<List<SurveyQuestion>> GetSurveyQA(string surveyHeaderID, string surveyGroupCode);

        Task<List<SurveyQuestion>> GetSurveyAllQA(string surveyHeaderID);

        Task<SurveyResponse> SaveSurveyQuestion(SurveyQuestion surveyQuestion);

        Task<SurveyResponse> SaveSurveyResponse(SurveyQuestion surveyQuestion);

        Task<List<SurveyGroup>> GetSurveyGroup(string surveyCode);

        Task<List<int>> GetFreeFieldNumbers();

        Task<SurveyHeader> GetSurveyHeader(string surveyHeaderID);

        Task<SurveyHeader> SaveSurveyHeader(SurveyHeader surveyHeader);

        Task<SurveyItem> GetSurvey(string surveyId);

        /// <summary>
        /// freeFields is optional and defaults to null when it is not supplied.
        /// </summary>
        Task<List<SurveyListItem>> SearchSurveys(int resourceID, FilterData filterData, List<int> freeFields = null);

        Task<SurveyRequest> GetSurveyRequest(Guid requestID);

        Task<SurveyType> GetSurveyType(string surveyCode);

        Task<List<Item>> GetItems(string assortment, bool isNext);

        Task<List<Item>> SearchItems(string searchTerm, string assortment, bool isNext);

        Task<IEnumerable<AttachmentListItem>> GetAttachmentListAsync(Guid AttachmentsId);

        Task<byte[]> GetAttachmentAsync(Guid documentId, Guid attachmentId, string fileName);

        /// <summary>
        /// Returns a nullable Guid, so callers must allow for no ID coming back.
        /// </summary>
        Task<Guid?> UploadAttachment(Stream fileStream, IUploadProgress progressListener);

        Task<AttachmentListItem> SaveAttachmentToQuestion(string requestID, Guid attId, Guid messageId, string fileName,
            string extension, bool isNew);

        Task<bool> DeleteAttachment(Guid attachmentId);

        /// <summary>
        /// Takes the file names and the streams as separate lists, along with an optional request
        /// ID and a progress listener.
        /// </summary>
        Task<List<Guid>> UploadMultipleAttachments(List<string> fileNames, List<Stream> files,
            Guid? requestId, IUploadProgress progressListener);
    }
}
