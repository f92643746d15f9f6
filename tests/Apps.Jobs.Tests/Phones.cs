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

        /// <summary>The app's phone after the login.</summary>
        public Phone LoggedIn(string app)
        {
            if (_app != app)
            {
                _phone?.Dispose();
                _phone = Phone.Start(app, Path.Combine(Path.GetTempPath(), "jobs-tests-" + Guid.NewGuid().ToString("N")));
                _phone.Log = TextWriter.Null;
                _app = app;
                LogIn(_phone, _server.Urls.First(), "jdevries", "harbour1");
            }

            // What an earlier test left open (an error) is closed, so each test starts from the app's screens.
            for (var i = 0; i < 3 && _phone.Screen().Contains("(alert)"); i++)
            {
                _phone.Send("back");
            }

            return _phone;
        }

        /// <summary>The login from Welcome: the terms, the server's address and the user's credentials.</summary>
        public static void LogIn(Phone phone, string address, string user, string password) =>
            Assert.Contains("menu: open the menu", global::Jobs.Shared.PhoneSteps.LogIn(phone, address, user, password));

        /// <summary>HourEntry's week list opened anew on the week of the given Monday (it opens on today's week), by the arrows beside the week: the previous week, then the next.</summary>
        public static string Week(Phone phone, DateTime monday)
        {
            var week = Menu(phone, "Hour Entries");
            var today = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            var weeks = (today - monday).Days / 7;
            for (var i = 0; i < Math.Abs(weeks); i++)
            {
                var arrow = week.Split('\n').Where(line => line.EndsWith("tap: (IconLabelButtonView_btnIcon)")).ElementAt(weeks > 0 ? 0 : 1);
                phone.Send("tap " + arrow.Substring(0, arrow.IndexOf('.')).Trim());
                week = phone.Screen();
            }

            return week;
        }

        /// <summary>Sends the command to the nth element that ends with the text, or holds it after its number, after the line holding the other text.</summary>
        public static string Send(Phone phone, string command, string element, string after = "", int nth = 0)
        {
            var lines = phone.Screen().Split('\n').ToList();
            var line = lines.Skip(lines.FindIndex(l => l.Contains(after))).Where(l => l.EndsWith(element) || l.Contains(". " + element)).ElementAt(nth);
            phone.Send(command.Replace("N", line.Substring(0, line.IndexOf('.')).Trim()));
            return phone.Screen();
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
