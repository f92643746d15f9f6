/*
 * Tests that SynergyConnection renews an emptied access token with the most recent refresh token
 * and stores the new pair. StartTokenService runs an HttpListener under /oauth/ on a free loopback
 * port. It records every form body it receives and answers refresh-token grants with the next
 * numbered pair. The test signs in with R0, empties the access token, asks for a valid one, and
 * then checks which grant was sent and where the new tokens ended up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Exceptions;
using Xunit;

namespace CyveTix.Tests;

[Collection("Device data folder")]
public class SynergyConnectionTests
{
    /// <summary>
    /// A token service on this machine: each refresh token is traded for the next pair, "R0" for
    /// "A1"/"R1" and so on; any other grant is refused.
    /// </summary>
    private static (HttpListener Listener, List<string> Grants) StartTokenService(out string url)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();

        var listener = new HttpListener();
        listener.Prefixes.Add(url + "/oauth/");
        listener.Start();
        var grants = new List<string>();
        // The loop serves requests in the background until the listener is stopped in the test's
        // finally block; grants keeps the bodies in arrival order.
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var grant = new StreamReader(context.Request.InputStream).ReadToEnd();
                grants.Add(grant);
                var start = grant.IndexOf("refresh_token=R", StringComparison.Ordinal);
                var reply = string.Empty;
                if (start >= 0)
                {
                    // Offset 15 is the length of "refresh_token=R", so one digit is read. For
                    // example, "refresh_token=R1&client_id=client1" gives 2 and the reply A2/R2.
                    var next = int.Parse(grant.Substring(start + 15, 1)) + 1;
                    reply = $"{{\"access_token\":\"A{next}\",\"refresh_token\":\"R{next}\",\"expires_in\":3600}}";
                }
                else
                    context.Response.StatusCode = 400;
                var body = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        return (listener, grants);
    }

    [Fact]
    public async Task AnEmptiedAccessTokenIsRenewedWithTheLatestRefreshToken()
    {
        // The data folder is set because CoreSettings keeps the refresh token in secure storage
        // there.
        Xamarin.Essentials.Host.DataFolder.Location = Path.Combine(Path.GetTempPath(), "cyvetix-tests-" + Guid.NewGuid());
        var (listener, grants) = StartTokenService(out var authority);
        var settings = new CoreSettings(new MemorySettings());
        var web = new FakeWebClient();
        var connection = new SynergyConnection(new FakeRestClient(), web, settings);
        var agent = new UserAgentBuilder("Synergy", "1.0");
        try
        {
            // Creating the connection trades R0 for A1/R1 (grants[0]). Emptying the access token
            // then makes EnsureAccessToken trade R1 for A2/R2 (grants[1]).
            await connection.CreateAuth0Connection("http://127.0.0.1:5080", authority, "R0", "client1", false, agent);
            connection.AccessToken = string.Empty;
            await connection.EnsureAccessToken();

            Assert.Equal(AuthenticationMode.FID, connection.AuthenticationMode);
            Assert.Equal("grant_type=refresh_token&refresh_token=R1&client_id=client1", grants[1]);
            Assert.Equal("A2", connection.AccessToken);
            // The renewed token also reaches the web client, not just the connection.
            Assert.Equal("A2", web.AccessToken);
            Assert.Equal("R2", await settings.GetRefreshToken());

            // A refused grant is a token error, which sends the user back to signing in.
            await Assert.ThrowsAsync<TokenException>(() => connection.CreateAuth0Connection("http://127.0.0.1:5080", authority, "code", "verifier", "authorization_code", "client1", false, agent));
        }
        finally
        {
            listener.Stop();
        }
    }
}
