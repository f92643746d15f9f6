/*
 * Builds JSON request messages for the survey signing web service actions and maps their replies.
 * GetEmailAddresses sends job detail IDs and pairs the returned addresses with names.
 * DoNewSurveySigning first uploads the signature image through the binary data source under the
 * signature message ID, and only then posts the signing action that refers to that ID. Both calls
 * use the cancellation source the repository inherits, so cancelling the repository aborts them.
 */
namespace TorveDor.Survey.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using CyveTix.App.Helpers;
    using CyveTix.DataSources.Interfaces;
    using CyveTix.Helpers;
    using CyveTix.Repositories;
    using TorveDor.Survey.DataModels;
    using TorveDor.Survey.DataSources;
    using TorveDor.Survey.Models;
    using Newtonsoft.Json.Linq;

    public class SignRepository : BaseRepository, ISignRepository
    {
        private readonly ISurveyDataSource _dataSource;
        private readonly IBinaryDataSource _binaryDataSource;

        public SignRepository(ISurveyDataSource surveyDataSoure, IBinaryDataSource binaryDataSource)
        {
            _binaryDataSource = binaryDataSource;
            _dataSource = surveyDataSoure;
        }

        public async Task<List<EmailAddress>> GetEmailAddresses(List<string> jobDetailIDs)
        {
            List<EmailAddress> list = new List<EmailAddress>();
            JObject svInputMessage = new JObject();
            JObject svJobDetailIDs = new JObject();
            JObject svResults = new JObject();

            // Nests the IDs as {"InputMessage":{"JobDetailIDs":{"results":[...]}}}; for IDs "7"
            // and "9" the results array is ["7","9"].
            svResults.Add("results", new JArray(jobDetailIDs.ToArray<object>()));
            svJobDetailIDs.Add("JobDetailIDs", svResults);
            svInputMessage.Add("InputMessage", svJobDetailIDs);

            SVEMailAddresses svResult = await _dataSource.ActionPostAsync<SVEMailAddresses>("/services/calvetro.action.rest.svc/GetSignEmailAddresses_Process", svInputMessage.ToString(), CancellationTokenSource.Token);

            if (svResult != null)
            {
                // Addresses and names are paired by position, so FullNames must hold at least as
                // many entries as EmailAddresses.
                for (int i = 0; i < svResult.EmailAddresses.Count; i++)
                {
                    list.Add(new EmailAddress()
                    {
                        Email = svResult.EmailAddresses[i],
                        Name = svResult.FullNames[i]
                    });
                }
            }
            return list;
        }

        public async Task<bool> DoNewSurveySigning(string surveyHeaderID, Guid messageID, string additionalRemarks, string email, string fullName, string accountName, byte[] image)
        {
            JObject inputMessage = new JObject();
            JObject svParam = new JObject();
            svParam.Add("SurveyHeaderID", surveyHeaderID.ToString());
            // Braces are stripped so the ID is sent as bare hex groups, matching the ID the image
            // is uploaded under below.
            svParam.Add("SignatureMessageID", messageID.ToString().Replace("{", "").Replace("}", ""));
            // The document text is the remarks, a blank line, today's date as dd-MM-yyyy, then the
            // signer's full name on its own line.
            svParam.Add("DocumentContent", $"{additionalRemarks}\r\n\r\n{DateTime.Now:dd-MM-yyyy}\r\n{fullName}");

            string subject = $"{accountName} Signed survey {DateTime.Now:dd-MM-yyyy}";
            svParam.Add("Subject", subject);

            // The Email key is left out entirely when no address is given, not sent empty.
            if (!string.IsNullOrEmpty(email))
            {
                svParam.Add("Email", email);
            }

            svParam.Add("Filename", $"SignedSurvey-{DateTime.Now:dd-MM-yyyy}.pdf");

            inputMessage.Add("InputMessage", svParam);

            // The image must be stored under the message ID before the signing action runs; if the
            // upload fails the action is never posted and false is returned.
            bool dataResult = await _binaryDataSource.UploadBinaryData(messageID, image, null, CancellationTokenSource);

            if (dataResult)
            {
                var result = await _dataSource.ActionPostAsync<SVNewSignResult>("/services/calvetro.action.rest.svc/CSSSSignSurveyAction_Process", inputMessage.ToString(), CancellationTokenSource.Token);

                if (result != null)
                {
                    // A negative return value from the service is turned into a translated
                    // exception instead of a false result.
                    if (result.ReturnValue < 0)
                    {
                        string errorMessage = $"{Translator.Translate("43985", "Signing has failed.")} {Translator.Translate("43986", "Please ask your administrator to check if the Reporting Server and services are running.")}";
                        throw new Exception(errorMessage);
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // A null reply is still reported as success, because the upload already
                    // succeeded.
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
