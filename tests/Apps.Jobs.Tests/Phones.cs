using System;
using System.IO;
using System.Linq;
using Device;
using Xunit;

namespace Apps.Jobs.Tests
{
    /// <summary>
    /// The server stand-in in the test process, and the phone logged in to it as Jan de Vries. The
    /// apps keep their application and container in statics, so one app runs at a time: a test of
    /// another app logs that one in first.
    /// </summary>
    public sealed class Phones : IDisposable
    {
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server = Server.Program.Start(new[] { "--urls", "http://127.0.0.1:0" });
        private Phone _phone;
        private string _app;

        /// <summary>The app's phone after the login, showing its home screen.</summary>
        public Phone LoggedIn(string app)
        {
            if (_app != app)
            {
                _phone?.Dispose();
                _phone = Phone.Start(app, Path.Combine(Path.GetTempPath(), "jobs-tests-" + Guid.NewGuid().ToString("N")));
                _phone.Log = TextWriter.Null;
                _app = app;
                Tap(_phone, "Agree & Continue");
                _phone.Send("type " + Number(Tap(_phone, "Login"), "(Type the Synergy address here)") + " " + _server.Urls.First());
                var credentials = Tap(_phone, "Continue");
                _phone.Send("type " + Number(credentials, "(Username)") + " jdevries");
                _phone.Send("type " + Number(credentials, "(Password)") + " harbour1");
                Assert.Contains("menu: open the menu", Tap(_phone, "Login"));
            }

            return _phone;
        }

        /// <summary>Opens the menu and its item (a caption that has no translation shows with a $).</summary>
        public static string Menu(Phone phone, string item)
        {
            Tap(phone, "open the menu");
            return Tap(phone, item);
        }

        /// <summary>
        /// Taps the first element whose text holds the given text; a tappable element before a
        /// list row that shows the same text.
        /// </summary>
        public static string Tap(Phone phone, string text)
        {
            phone.Send("tap " + Number(phone.Screen(), text));
            return phone.Screen();
        }

        public static int Number(string screen, string text)
        {
            var elements = screen.Split('\n').Where(line => line.Contains(". ") && line.Contains(": "))
                .Select(line => (Number: line.Substring(0, line.IndexOf('.')).Trim(), Kind: line.Substring(line.IndexOf(". ") + 2, line.IndexOf(": ") - line.IndexOf(". ") - 2), Text: line.Substring(line.IndexOf(": ") + 2)))
                .Where(e => e.Number.All(char.IsDigit) && e.Text.Contains(text)).ToList();
            var element = elements.FirstOrDefault(e => e.Kind == "tap" || e.Kind == "button" || e.Kind == "menu");
            if (element.Number == null)
            {
                element = elements.FirstOrDefault();
            }

            return element.Number == null ? throw new InvalidOperationException("no '" + text + "' on\n" + screen) : int.Parse(element.Number);
        }

        public void Dispose()
        {
            _phone?.Dispose();
            _server.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("Phones", DisableParallelization = true)]
    public class PhonesCollection : ICollectionFixture<Phones>
    {
    }
}
