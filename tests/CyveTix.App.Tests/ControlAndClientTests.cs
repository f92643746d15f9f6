/*
 * Three separate checks. The first starts a TestApp on a fresh data folder, which is why the class
 * joins the "IoC" collection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xunit;

namespace CyveTix.App.Tests;

/// <summary>
/// The title bar's letters, the what's-new version check and the web client's shared cancel.
/// </summary>
[Collection("IoC")]
public class ControlAndClientTests
{
    [Fact]
    public void Titlebar_HugeLettersKeepTheLargeFont()
    {
        Forms.Init(new Android.App.Activity(), null);
        Xamarin.Essentials.Host.DataFolder.Location = Path.Combine(Path.GetTempPath(), "cyvetix-app-tests-" + Guid.NewGuid());
        _ = new TestApp(new TestSetup());

        // The third constructor argument selects the large size: 32 instead of 18.
        Assert.Equal(32, new TitlebarViewModel("Accounts", false, true).FontSize);
        Assert.Equal(18, new TitlebarViewModel("Accounts", false).FontSize);
    }

    [Fact]
    public void IsVersionHigher_ReadsLargeAndPreReleaseParts()
    {
        // 40000 is larger than 32767, the largest Int16 value, and must still compare as higher. A
        // pre-release suffix ranks above an older version but not above its own release.
        Assert.True(Utilities.IsVersionHigher("1.0.32767", "1.0.40000"));
        Assert.True(Utilities.IsVersionHigher("1.0.0", "1.1.0-beta"));
        Assert.False(Utilities.IsVersionHigher("1.1.0", "1.1.0-beta"));
    }

    [Fact]
    public async Task WebClient_CancelStopsARequestInFlight()
    {
        // Port 0 lets the system pick a free port. The server accepts the connection but never
        // replies, so only Cancel can end the request. WhenAny caps the wait at five seconds, and
        // a cancelled request is expected to yield null.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
        var client = new NetWebHttpClient();
        client.Init(null, "tests", false, url, null, null, null);

        var request = client.GetAsync(new Uri(url + "/docs/slow.aspx"), null, CancellationToken.None);
        using var unanswered = await server.AcceptTcpClientAsync();
        client.Cancel();

        Assert.Same(request, await Task.WhenAny(request, Task.Delay(5000)));
        Assert.Null(await request);
        server.Stop();
    }
}
