/*
 * Handles signing data. It looks up e-mail addresses and sign list items, fetches sign documents
 * by message ids, and submits a signing with signer details and an image. It also records an
 * evaluation score, and it exposes Cancel and IgnoreOnline alongside.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using TorveDor.Survey.Models;

namespace Calvetro.FieldService.Repositories
{
    public interface ISignRepository
    {
        void Cancel();
        bool IgnoreOnline { get; set; }
        Task<List<EmailAddress>> GetEmailAddresses(List<string> jobDetailIDs);

        Task<List<SignListItem>> GetSignList(string accountID);

        Task<SignDocumentResult> GetSignDocument(string[] messageIds);

        Task<SignListItem> GetSignListItemFromMainCard(string accountID, Guid jobDetailID);

        /// <summary>
        /// Job details are passed as string ids, and the image is passed as raw bytes.
        /// </summary>
        Task<RepositoryResult<bool>> DoNewSigning(List<string> jobDetails, Guid messageID, string additionalRemarks, string email, string fullName, string accountName, byte[] image);

        Task<RepositoryResult<bool>> UpdateEvaluationScore(List<string> jobDetails, int score);
    }
}
