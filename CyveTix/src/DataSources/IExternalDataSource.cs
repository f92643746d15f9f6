/*
 * Obsolete contract for reading entities, lists and raw file bytes, and for uploading image data
 * from streams or byte arrays. Upload progress goes to an IUploadProgress as a double.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
namespace CyveTix.DataSources;
using System.Threading;

[Obsolete("The IExternalDatasource is obsolete, please use the ServiceDatasource instead.")]
public interface IExternalDataSource
{
    Task<T> GetEntityAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class;

    /// <summary>
    /// Returns T rather than List&lt;T&gt;, so T names the whole list type.
    /// </summary>
    Task<T> GetListAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class;

    Task<T> PostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class;

    /// <summary>
    /// The stream and byte-array overloads both return a single Guid for the uploaded file.
    /// </summary>
    Task<Guid> PostImageDataAsync(string endPoint, string fileName, Stream stream, CancellationToken cancellationToken);

    Task<Guid> PostImageDataAsync(string endPoint, string fileName, byte[] fileData, CancellationToken cancellationToken);

    /// <summary>
    /// Takes file names and streams as two separate lists and returns a list of Guids, with
    /// progress reported to the listener.
    /// </summary>
    Task<List<Guid>> PostEntityImageDataAsync(string endPoint, List<string> fileNames, List<Stream> files, IUploadProgress progressListener, CancellationToken cancellationToken);

    /// <summary>
    /// This overload returns no result body.
    /// </summary>
    Task PostAsync(string endPoint, string postData, CancellationToken cancellationToken);

    Task<byte[]> GetFileAsync(string endpoint, CancellationToken cancellationToken);

    /// <summary>
    /// Reports success only as a bool, unlike the Guid returned by the other image posts.
    /// </summary>
    Task<bool> PostSingleImageDataAsync(string endPoint, string fileName, Stream file, IUploadProgress progressListener, CancellationToken cancellationToken);
}

/// <summary>
/// Has a single callback with no scale stated for the progress value.
/// </summary>
public interface IUploadProgress
{
    void OnProgress(double progress);
}
