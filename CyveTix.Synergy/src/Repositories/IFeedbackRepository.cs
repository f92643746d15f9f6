/*
 * Sends feedback as a written message with name and email or as a star rating, each with the
 * company, an optional social id, and the app name and version.
 */
using CyveTix.Repositories;
using System;
using System.Threading.Tasks;

namespace CyveTix.Synergy.Repositories
{
    public interface IFeedbackRepository : IBaseRepository
    {

        Task PostNewFeedbackMessage(string name, string email, string message, string companyId,
            Guid? SocialId, string appName, string appVersion);

        Task PostNewFeedbackStars(int stars, string companyId, Guid? SocialId, string appName, string appVersion);
    }
}
