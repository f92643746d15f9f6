/*
 * Saves a document through the real document data source and reads back the single POST it makes,
 * pinning the order and content of the Save action's input list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Tests;
using Newtonsoft.Json.Linq;
using TorveDor.Document.DataSources;
using TorveDor.Document.Repositories;
using Xunit;

namespace TorveDor.Document.Tests;

public class DocumentRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly DocumentRepository _repository;

    public DocumentRepositoryTests()
    {
        var connection = new FakeConnection("http://127.0.0.1:5080", _client);
        _repository = new DocumentRepository(new DocumentDataSource(connection, new TranslationEngine(), new FakeReachability(), null), Session.For(1002, 267.1), connection);
    }

    [Fact]
    public async Task SavingPostsOnlyTheChangedFieldsThenTheDocumentsIdAndType()
    {
        // Empty results are enough, since only what was sent is inspected.
        _client.Reply = _ => "{\"d\":{\"results\":[]}}";
        var id = Guid.NewGuid();
        var document = new Models.Document { Id = id, Type = 20 };
        // SetInitialValue sets the baseline each field is compared against, so Body, left at its
        // initial value, is not sent.
        document.SubjectProperty.SetInitialValue("Visit report");
        document.BodyProperty.SetInitialValue("<p>Notes</p>");
        // Only Subject now differs from its initial value.
        document.Subject = "Visit report Dune Logistics";

        await _repository.SaveDocument(document);

        var sent = _client.Sent.Single();
        Assert.Equal("http://127.0.0.1:5080/services/calvetro.documentflow.rest.svc/Action", sent.Uri.ToString());
        var post = JObject.Parse(sent.Body);
        Assert.Equal("Save", (string)post["Name"]);
        var input = post["InputMessage"].Select(p => ((string)p["Name"], (string)p["Value"])).ToList();
        // Changed fields come first, then ID and Type, with Type's number sent as a string.
        Assert.Equal(new[] { ("Subject", "Visit report Dune Logistics"), ("ID", id.ToString()), ("Type", "20") }, input);
    }
}
