/*
 * Sends user feedback, either a text message or a star rating, to the feedback data source as JSON
 * strings. The message is serialized from a dictionary, while the rating string is assembled by
 * hand with single-quoted values.
 */
using CyveTix.DataSources;
using CyveTix.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveTix.Synergy.Repositories
{
    public class FeedbackRepository : BaseRepository, IFeedbackRepository
    {
        IFeedbackDataSource _feedbackDataSource;
        public FeedbackRepository(IFeedbackDataSource feedbackDataSource)
        {
            _feedbackDataSource = feedbackDataSource;
        }

        public async Task PostNewFeedbackMessage(string name, string email, string message, string companyId, Guid? socialId, string appName, string appVersion)
        {
            // Null fields are sent as empty strings, and Name gets a leading space, so a name N is
            // sent as " N" and a null name as a single space.
            var feedbackJson = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "Name", $" {name}" },
                { "Email", email ?? string.Empty },
                { "Message", message ?? string.Empty },
                { "CompanyId", companyId ?? string.Empty },
                { "SocialId", socialId?.ToString() ?? string.Empty },
                { "AppName", appName ?? string.Empty },
                { "AppVersion", appVersion ?? string.Empty }
            });
            await _feedbackDataSource.PostAsync(feedbackJson);
        }

        public async Task PostNewFeedbackStars(int stars, string companyId, Guid? socialId, string appName, string appVersion)
        {
            // Values are placed inside single quotes as they are; a null socialId, companyId,
            // appName or appVersion leaves empty quotes.
            await _feedbackDataSource.PostStarsAsync($"{{'StarCount': {stars} , 'CompanyId':'{companyId}', 'SocialId':'{socialId}', 'AppName':'{appName}', 'Version':'{appVersion}' }}");
        }
    }

    /// <summary>
    /// Holds the same fields that PostNewFeedbackMessage sends as keys.
    /// </summary>
    public class FeedbackMessagePostData
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
        public string CompanyId { get; set; }
        public Guid? SocialId { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
    }

    /// <summary>
    /// Holds a star count together with the fields that identify a rating.
    /// </summary>
    public class FeedbackStarsPostData
    {
        public int Stars { get; set; }
        public string CompanyId { get; set; }
        public Guid? SocialId { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
    }
}
