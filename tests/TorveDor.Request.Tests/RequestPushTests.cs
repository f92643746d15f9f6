/*
 * Checks the push handler on request notifications: which pushes open a request, and when a push
 * is dropped because its request type is blocked. FolderSQLite points the database helper at a new
 * temporary folder for each test instance. Handler subclasses RequestPushHandler to reach its
 * protected static IsPushBlocked. Dispose resets the SQLite connection pool before deleting the
 * folder, so no pooled connection still refers to a database inside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using SQLite;
using Xunit;

namespace TorveDor.Request.Tests;

public class RequestPushTests : IDisposable
{
    /// <summary>
    /// The device's databases, kept in a folder of the test's own.
    /// </summary>
    private class FolderSQLite : ISQLite
    {
        /// <summary>
        /// The N format gives a GUID without dashes, so each instance gets its own folder.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "request-push-" + Guid.NewGuid().ToString("N"));

        public FolderSQLite() => Directory.CreateDirectory(Folder);

        public SQLiteAsyncConnection GetAsyncConnection(string fileName) => new SQLiteAsyncConnection(Path.Combine(Folder, fileName));
        public bool DatabaseExists(string fileName) => File.Exists(Path.Combine(Folder, fileName));
        public void DropDataBase(string fileName) => File.Delete(Path.Combine(Folder, fileName));
    }

    /// <summary>
    /// Opens the push handler's message filter to the test.
    /// </summary>
    private class Handler : RequestPushHandler
    {
        public Handler() : base(null, null, null) { }

        public static bool Blocked(IDictionary<string, string> message, ISQLite sql) => IsPushBlocked(message, sql);
    }

    private readonly FolderSQLite _sql = new FolderSQLite();

    public void Dispose()
    {
        SQLiteAsyncConnection.ResetPool();
        Directory.Delete(_sql.Folder, true);
    }

    [Fact]
    public void ARequestPushOpensThatRequestAndOtherPushesAreLeftToTheirHandlers()
    {
        var id = Guid.NewGuid();

        // A push of type request with a parsable id yields a start that names the Request entity
        // and carries the id as a Guid.
        var start = new Handler().ProcessPush(new Dictionary<string, string> { ["type"] = "request", ["id"] = id.ToString() });

        Assert.Equal("Request", start.EntityToShow);
        Assert.Equal(id, start.Parameter);
        // Pushes of any other type, and a request push with an empty id, both return null.
        Assert.Null(new Handler().ProcessPush(new Dictionary<string, string> { ["type"] = "chat", ["id"] = id.ToString() }));
        Assert.Null(new Handler().ProcessPush(new Dictionary<string, string> { ["type"] = "request", ["id"] = "" }));
    }

    [Fact]
    public void ARequestPushIsDroppedWhenItsTypeIsInTheBlockedTypes()
    {
        // Synergy.db is created by hand with one blocked type, 2, and IsPushBlocked reads it
        // through the ISQLite it is given.
        var connection = new SQLiteConnection(Path.Combine(_sql.Folder, "Synergy.db"));
        connection.CreateTable<DBRequestType>();
        connection.Insert(new DBRequestType { Type = 2, Description = "Sick leave", Blocked = true });
        // The connection is closed so the handler opens the database on its own.
        connection.Close();

        Assert.True(Handler.Blocked(new Dictionary<string, string> { ["type"] = "request", ["requesttype"] = "2" }, _sql));
        // A type with no blocked row, here 1, lets the push through.
        Assert.False(Handler.Blocked(new Dictionary<string, string> { ["type"] = "request", ["requesttype"] = "1" }, _sql));
    }
}
