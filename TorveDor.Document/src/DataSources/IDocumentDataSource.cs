/*
 * Extends ISynergyDataSource with a generic, cancellable post of string data to an endpoint that
 * returns a reference-type result.
 */
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using TorveDor.Document.Models;

namespace TorveDor.Document.DataSources
{
    public interface IDocumentDataSource : ISynergyDataSource
    {
        Task<T> DocumentPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken)
            where T : class;
    }
}
