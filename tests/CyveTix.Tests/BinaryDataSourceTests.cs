/*
 * Runs BinaryDataSource against a FakeRestClient whose Reply acts as the server. In the first
 * test, POSTs store each chunk by sequence number and GETs return the stored chunk named in the
 * URI's filter, so an upload followed by a download round-trips the bytes. The second test answers
 * every request with an error body and checks the exception, the cancelled token source and how
 * many requests were sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Exceptions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyveTix.Tests;

public class BinaryDataSourceTests
{
    [Fact]
    public async Task FileTravelsInChunksAndComesBackWhole()
    {
        var chunks = new Dictionary<int, string>();
        var client = new FakeRestClient
        {
            Reply = request =>
            {
                // Uploads arrive as POSTs whose JSON body carries Sequence and DataString.
                if (request.Method == "POST")
                {
                    var chunk = JObject.Parse(request.Body);
                    chunks[(int)chunk["Sequence"]] = (string)chunk["DataString"];
                    return "{}";
                }

                // The sequence number is read from the "Sequence eq N" filter in the GET address.
                // An unknown number gets an empty results list.
                var sequence = int.Parse(Regex.Match(request.Uri.ToString(), @"Sequence eq (\d+)").Groups[1].Value);
                return chunks.TryGetValue(sequence, out var data)
                    ? new JObject { ["d"] = new JObject { ["results"] = new JArray(new JObject { ["Sequence"] = sequence, ["Data"] = data }) } }.ToString()
                    : "{\"d\":{\"results\":[]}}";
            }
        };
        var dataSource = new BinaryDataSource(new FakeConnection("http://127.0.0.1:5080", client), new FakeReachability(), new TranslationEngine());
        // The length is chosen so that, as the key assertion below expects, the upload splits into
        // chunks 0, 1 and 2.
        var file = Enumerable.Range(0, 2 * 40960 + 100).Select(i => (byte)(i % 251)).ToArray();
        var messageId = Guid.NewGuid();

        var uploaded = await dataSource.UploadBinaryData(messageId, file, null, new CancellationTokenSource());
        var downloaded = await dataSource.RetrieveBinaryDataFile(messageId, CancellationToken.None);

        Assert.True(uploaded);
        Assert.Equal(new[] { 0, 1, 2 }, chunks.Keys.OrderBy(k => k));
        Assert.Equal(file, downloaded);
    }

    [Fact]
    public async Task RejectedChunkCancelsTheUploadAndRaisesTheServersMessage()
    {
        // Every request, whatever it is, receives the same error body.
        var client = new FakeRestClient { Reply = _ => "{\"error\":{\"message\":{\"value\":\"Disk full\"}}}" };
        var dataSource = new BinaryDataSource(new FakeConnection("http://127.0.0.1:5080", client), new FakeReachability(), new TranslationEngine());
        var tokenSource = new CancellationTokenSource();

        var error = await Assert.ThrowsAsync<CalvetroConnectionException>(() => dataSource.UploadBinaryData(Guid.NewGuid(), new byte[100], null, tokenSource));

        Assert.Equal("Disk full", error.Message);
        Assert.True(tokenSource.IsCancellationRequested);
        // Exactly three requests reach the client before the exception ends the upload.
        Assert.Equal(3, client.Sent.Count);
    }
}
