/*
 * Reads and writes content keyed by a message Guid, either as a string or as raw bytes.
 */
using System;
namespace CyveTix.DataSources.Interfaces;

using System.Threading.Tasks;
using System.Threading;

public interface IBinaryDataSource
{
    Task<string> RetrieveBinaryData(Guid messageId, CancellationToken cancellationToken);

    Task<byte[]> RetrieveBinaryDataFile(Guid messageId, CancellationToken cancellationToken);

    /// <summary>
    /// Uploads take a CancellationTokenSource, whereas reads take only a token.
    /// </summary>
    Task<bool> UploadBinaryData(Guid messageId, string stringData, CancellationTokenSource tokenSource);

    Task<bool> UploadBinaryData(Guid messageId, byte[] binaryData, IUploadProgress progressListener, CancellationTokenSource tokenSource);
}
