using System;
using System.IO;
using System.Linq;
using Device;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>One phone at a time: this class runs alone, after the others.</summary>
    [CollectionDefinition("Hour types", DisableParallelization = true)]
    public class HourTypesCollection
    {
    }

    /// <summary>A service order's "Add Hour", on a phone and server of its own, logged in as pjansen.</summary>
    [Collection("Hour types")]
    public class HourTypeTests : IDisposable
    {
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server = Server.Program.Start(new[] { "--urls", "http://127.0.0.1:0" });
        private readonly Phone _phone;

        public HourTypeTests()
        {
            _phone = Phone.Start("fieldservice", Path.Combine(Path.GetTempPath(), "fs-hours-" + Guid.NewGuid().ToString("N")));
            _phone.Log = TextWriter.Null;
            global::Jobs.Shared.PhoneSteps.LogIn(_phone, _server.Urls.First(), "pjansen", "harbour3");
            Tap(": Got it!");
        }

        public void Dispose()
        {
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance;
            Android.App.Instrumentation.RunOnMainSync(() => _ = popups.PopupStack.Count > 0 ? popups.PopAllAsync(false) : null);
            _phone.Dispose();
            _server.StopAsync().GetAwaiter().GetResult();
        }

        private int Number(string element)
        {
            var screen = _phone.Screen();
            var line = screen.Split('\n').Select(l => l.TrimEnd()).FirstOrDefault(l => l.EndsWith(element) || l.Contains(element)) ?? throw new InvalidOperationException("no '" + element + "' on\n" + screen);
            return int.Parse(line.Substring(0, line.IndexOf('.')).Trim());
        }

        private string Tap(string element)
        {
            _phone.Send("tap " + Number(element));
            return _phone.Screen();
        }

        /// <summary>A new line opens the hour types above it; the chosen type shows on the line, with the types closed.</summary>
        [Fact]
        public void AChosenHourTypeShowsOnTheNewLine()
        {
            Tap("row: Service List");
            Tap("tap: 08:00 | 12:00 | Bright Marine BV - Pump P-12 leaking");
            Tap("tap: (RoundButtonView_btn)");
            Assert.Contains("tap: Hour types", Tap("tap: Add Hour"));
            var line = Tap("row: Overtime hour | SRV-OT");
            Assert.DoesNotContain("Hour types", line);
            Assert.Contains("SRV-OT - Overtime hour", line);
        }
    }
}
