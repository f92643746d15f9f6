/*
 * Signing contract with a cancel call, email address lookup by job detail IDs, and a survey
 * signing call that takes image bytes.
 */
using TorveDor.Survey.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.Repositories;

namespace TorveDor.Survey.Repositories
{
    public interface ISignRepository
    {
        void Cancel();

        Task<List<EmailAddress>> GetEmailAddresses(List<string> jobDetailIDs);

        Task<bool> DoNewSurveySigning(string surveyHeaderID, Guid messageID, string additionalRemarks, string email, string fullName, string accountName, byte[] image);
    }
}
