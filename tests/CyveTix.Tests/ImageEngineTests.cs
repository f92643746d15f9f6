/*
 * Checks that ImageEngine fetches an employee picture once, serves repeat loads without fetching
 * again, and gives a default image when the server has none. FileDatabase hands the engine a
 * SQLite connection on a new temporary file, and its setup and teardown calls do nothing. Pictures
 * counts every fetch, so the test can tell loads served without a fetch from real downloads.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using SQLite;
using Xunit;

namespace CyveTix.Tests;

public class ImageEngineTests
{
    /// <summary>
    /// The app's database, in a file of its own.
    /// </summary>
    private class FileDatabase : ISqlDataSource
    {
        /// <summary>
        /// Each instance names its file with a new GUID, so rows stored in one test run are never
        /// read by another.
        /// </summary>
        public SQLiteAsyncConnection Connection { get; } = new SQLiteAsyncConnection(Path.Combine(Path.GetTempPath(), $"cyvetix-tests-{Guid.NewGuid()}.db3"));
        public Task InitializeDatabase() => Task.CompletedTask;
        public Task ResetDatabase() => Task.CompletedTask;
        public void CloseConnection() { }
    }

    /// <summary>
    /// The server's pictures: employee 7 has one, the others have none.
    /// </summary>
    private class Pictures : ISynergyImageDataSource
    {
        public int Downloads { get; private set; }

        public Task<byte[]> GetEmployeeImageAsync(int employeeId)
        {
            Downloads++;
            // Only employee 7 has bytes; every other id gets null, which stands for a person with
            // no picture.
            return Task.FromResult(employeeId == 7 ? new byte[] { 1, 2, 3 } : null);
        }

        public Task<byte[]> GetAccountImageAsync(Guid accountId) => Task.FromResult<byte[]>(null);
        public Task<byte[]> GetContactImageAsync(Guid contactId) => Task.FromResult<byte[]>(null);
        public Task<byte[]> GetImageAsync(Uri imageUri) => Task.FromResult<byte[]>(null);
        public Uri UriFromUrl(string url) => null;
    }

    [Fact]
    public async Task EmployeePictureIsDownloadedOnceAndAMissingOneGivesTheDefault()
    {
        var pictures = new Pictures();
        var engine = new ImageEngine(pictures, new FileDatabase(), new FakeReachability());
        await engine.Initialize();

        var first = await engine.LoadEmployeeImageAsync(7);
        var again = await engine.LoadEmployeeImageAsync(7);
        var missing = await engine.LoadEmployeeImageAsync(8);

        Assert.Equal(new byte[] { 1, 2, 3 }, first);
        Assert.Equal(first, again);
        Assert.Equal(new byte[] { 1, 2, 3 }, engine.TryGetEmployeeImage(7));
        // Two downloads means one for employee 7 and one for employee 8, so the second load of 7
        // was served without fetching.
        Assert.Equal(2, pictures.Downloads);
        // The null from the server for employee 8 becomes the engine's default image, which is not
        // an empty array.
        Assert.Equal(engine.DefaultEmployeeImage(), missing);
        Assert.NotEmpty(missing);
    }
}
