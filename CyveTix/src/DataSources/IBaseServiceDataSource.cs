/*
 * Contract for a service client that works against BaseUrl, with typed reads, plus post, put,
 * merge and delete calls that each take an endpoint and a cancellation token. After a call,
 * NextUrl can be read from the same instance.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
namespace CyveTix.DataSources;
using System.Threading;

public interface IBaseServiceDataSource
{
    string BaseUrl { get; }

    string NextUrl { get; }

    /// <summary>
    /// T must be a value type here; reference types go through GetObject, Get or GetList.
    /// </summary>
    Task<T> GetPrimitive<T>(string endpoint, CancellationToken cancellationToken) where T : struct;

    Task<T> GetObject<T>(string endpoint, CancellationToken cancellationToken) where T : class;

    Task<T> Get<T>(string endpoint, CancellationToken cancellationToken) where T : class;

    Task<T> Get<T>(string endpoint, bool useSingleResultService, CancellationToken cancellationToken) where T : class;

    Task<List<T>> GetList<T>(string endpoint, CancellationToken cancellationToken) where T : class;

    Task<T> Post<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class;

    Task<T> Put<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class;

    /// <summary>
    /// Merge returns no payload, and Delete returns only a bool.
    /// </summary>
    Task Merge(string endpoint, string postData, CancellationToken cancellationToken);

    Task<bool> Delete(string endpoint, CancellationToken cancellationToken);
}
