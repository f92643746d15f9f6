using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using CyveTix.Tests;

namespace CyveTix.Tests;

/// <summary>
/// The server stand-in, started once in the test process: a FakeRestClient's calls go to it
/// under a user of its data, so the screens read what the server serves.
/// </summary>
public static class ServerStandIn
{
    private static readonly Lazy<string> Url = new Lazy<string>(() => Server.Program.Start(new[] { "--urls", "http://127.0.0.1:0" }).Urls.First());
    private static readonly HttpClient Http = new HttpClient();

    public static Func<SentRequest, string> As(string user, string password) => sent =>
    {
        var message = new HttpRequestMessage(new HttpMethod(sent.Method), new Uri(new Uri(Url.Value), sent.Uri.PathAndQuery));
        message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
        foreach (var header in sent.Headers ?? new System.Collections.Generic.Dictionary<string, string>())
            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
        if (sent.Body != null)
            message.Content = new StringContent(sent.Body, Encoding.UTF8, "application/json");
        return Http.Send(message).Content.ReadAsStringAsync().GetAwaiter().GetResult();
    };
}
