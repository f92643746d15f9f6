/*
 * Checks the notes query the repository builds and how a reply row becomes a note, using a
 * recording client that returns one row for any request.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Tests;
using TorveDor.Document.DataSources;
using TorveDor.Document.Repositories;
using Xunit;

namespace TorveDor.Document.Tests;

public class NotesRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly NotesRepository _repository;

    public NotesRepositoryTests()
    {
        // Notes are read through the entity data source; a document repository is passed in
        // alongside, built with a null connection.
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        var session = Session.For(1002, 267.1);
        _repository = new NotesRepository(dataSource, session, new DocumentRepository(new DocumentDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null), session, null));
    }

    [Fact]
    public async Task TheNotesListShowsTheUsersOwnNotesAndSearchesTheirSubjects()
    {
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ID\":\"00000000-0000-0000-0006-000000000009\",\"Subject\":\"Call back Anna\",\"TypeName\":\"Note\",\"AttachmentCount\":2,\"IsEmail\":false,\"ModifiedDate\":\"2026-12-10T09:00:00\"}]}}";

        // The search text holds an apostrophe to show how quoting is handled.
        var notes = await _repository.GetNotes(query: "Anna's pump");

        // URL-decoded so the filter reads as plain OData text.
        var query = WebUtility.UrlDecode(_client.Sent.Single().Uri.Query);
        Assert.Contains("Type eq 86", query);
        // The creator filter uses the first number given to Session.For, quoted as a string.
        Assert.Contains("Creator eq '1002'", query);
        // The apostrophe is doubled inside the quoted literal, as OData string literals require.
        Assert.Contains("substringof('Anna''s pump', Subject)", query);
        Assert.Contains("ModifiedDate desc", query);
        var note = Assert.Single(notes);
        // ID, Subject and AttachmentCount map onto Id, Subject and AttachmentCount; the other
        // reply fields are not compared.
        Assert.Equal(new Guid("00000000-0000-0000-0006-000000000009"), note.Id);
        Assert.Equal("Call back Anna", note.Subject);
        Assert.Equal(2, note.AttachmentCount);
    }
}
