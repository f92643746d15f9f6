/*
 * Declares two awaitable operations, each taking one string and returning no value.
 */
using System.Threading.Tasks;

namespace CyveTix.DataSources {
    public interface IFeedbackDataSource {
        Task PostAsync(string postData);
        Task PostStarsAsync(string postData);
    }
}
