/*
 * Tests how HttpHelper.CheckStatus turns error statuses into exceptions, and what
 * SynergyDataSource.PingAsync learns from a server's reply. Ping starts an HttpListener on a free
 * loopback port that answers exactly one request with a chosen status and WWW-Authenticate
 * challenges. It then runs the ping against that port and returns the ping result together with
 * the path and User-Agent the listener saw, so each test can check both sides.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using Xunit;

namespace CyveTix.Tests;

public class ServerErrorTests
{
    /// <summary>
    /// Record.Exception returns null when nothing is thrown, so IsType also fails if a status
    /// raises no exception at all.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, typeof(CalvetroAuthenticationException))]
    [InlineData(HttpStatusCode.Forbidden, typeof(ForbiddenException))]
    [InlineData(HttpStatusCode.NotFound, typeof(EntityNotFoundException))]
    [InlineData(HttpStatusCode.InternalServerError, typeof(CalvetroConnectionException))]
    public void ErrorStatusesRaiseTheirException(HttpStatusCode status, Type exceptionType)
    {
        var response = new HttpResponseMessage(status);

        var error = Record.Exception(() => HttpHelper.CheckStatus(response, "<html>Error</html>"));

        Assert.IsType(exceptionType, error);
    }

    [Fact]
    public void ServerErrorWithODataBodyIsLeftToTheDataSource()
    {
        var response = new HttpResponseMessage(HttpStatusCode.BadRequest);

        // There is no assert: the test passes as long as CheckStatus returns without throwing for
        // a 400 whose body is an OData error.
        HttpHelper.CheckStatus(response, "{\"error\":{\"message\":{\"value\":\"Invalid filter\"}}}");
    }

    /// <summary>
    /// Serves one request on this machine with the given status and WWW-Authenticate headers, and
    /// returns the path and User-Agent it was asked with.
    /// </summary>
    private static async Task<(PingResult Result, string Path, string UserAgent)> Ping(HttpStatusCode status, params string[] authenticate)
    {
        // Binding to port 0 lets the system pick a free port; the probe is stopped at once so the
        // HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The continuation runs when the single request arrives; headers and status must be set
        // before Close, which sends the response.
        var served = listener.GetContextAsync().ContinueWith(task =>
        {
            var context = task.Result;
            foreach (var scheme in authenticate)
                context.Response.AddHeader("WWW-Authenticate", scheme);
            context.Response.StatusCode = (int)status;
            context.Response.Close();
            return (context.Request.Url.AbsolutePath, context.Request.UserAgent);
        });

        var dataSource = new SynergyDataSource(new FakeConnection($"http://127.0.0.1:{port}", new FakeRestClient()), new TranslationEngine(), new FakeReachability(), null);
        var result = await dataSource.PingAsync($"http://127.0.0.1:{port}/", new UserAgentBuilder("Calvetro Synergy", "1.2.0"));
        // This await completes only after the listener has handled a request, so the path and
        // User-Agent always come from the ping itself.
        var (path, userAgent) = await served;
        return (result, path, userAgent);
    }

    [Fact]
    public async Task PingLearnsTheSignInSchemeFromTheChallenge()
    {
        // Negotiate comes first, yet the result is Basic. A 401 that carries a challenge counts as
        // success, and the request went to /docs/portal.aspx although the ping was given the root
        // URL.
        var ping = await Ping(HttpStatusCode.Unauthorized, "Negotiate", "Basic realm=\"Synergy\"");

        Assert.Equal(PingStatus.Success, ping.Result.Status);
        Assert.Equal("Basic", ping.Result.AuthenticationScheme);
        Assert.Equal("/docs/portal.aspx", ping.Path);
        // The app name's space is dropped and the version is joined to it with a slash.
        Assert.Equal("CalvetroSynergy/1.2.0", ping.UserAgent);
    }

    [Fact]
    public async Task PingOfAFailingServerFails()
    {
        // A 500 with no challenge gives a failed ping.
        var ping = await Ping(HttpStatusCode.InternalServerError);

        Assert.Equal(PingStatus.Failed, ping.Result.Status);
    }
}
