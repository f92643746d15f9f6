/*
 * Data access contract for the server. It covers action posts that return one item or a list,
 * entity and list reads, file download, ping, post, put, merge, request post and delete, plus an
 * app log upload and a client reset. SkipToken and NextUrl are read from the same instance after
 * calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.DataSources.DataModels;

namespace CyveTix.DataSources.Interfaces;

using System.Threading;

public interface ISynergyDataSource
{
    string SkipToken { get; }
    string NextUrl { get; }

    /// <summary>
    /// ActionPostAsync returns one T, while ActionPostListAsync returns a List&lt;T&gt; for the
    /// same endpoint and body shape.
    /// </summary>
    Task<T> ActionPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class;

    Task<List<T>> ActionPostListAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class;

    Task<T> GetEntityAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class;

    /// <summary>
    /// Overload with a flag, as in IBaseServiceDataSource.Get.
    /// </summary>
    Task<T> GetEntityAsync<T>(string endpoint, bool useSingleResultService, CancellationToken cancellationToken) where T : class;

    Task<List<T>> GetListAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class;

    /// <summary>
    /// Takes a file name in addition to the endpoint and returns raw bytes.
    /// </summary>
    Task<byte[]> GetFileAsync(string endpoint, string fileName, CancellationToken cancellationToken);

    /// <summary>
    /// Takes its own URL and user agent builder. PingStatus aliases such as Ok, OK and Unavailable
    /// share the values of Success or Failed, so a switch cannot list an alias next to its target.
    /// </summary>
    Task<PingResult> PingAsync(string url, UserAgentBuilder userAgentBuilder);

    Task<bool> CheckSvcHandler();

    Task<T> PostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class;

    Task<T> PutAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class;

    Task MergeAsync(string endpoint, string postData, CancellationToken cancellationToken);

    Task<T> RequestPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class;

    Task<bool> DeleteAsync(string endpoint, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the other calls, takes no cancellation token.
    /// </summary>
    Task SendBacoAppLogAsync(string postData);

    void ResetClient();
}
