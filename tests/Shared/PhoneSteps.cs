using System;
using System.Linq;
using Device;

namespace Jobs.Shared
{
    /// <summary>The server stand-in, started once in the test process on a free loopback port.</summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server = Server.Program.Start(new[] { "--urls", "http://127.0.0.1:0" });

        public string Url => _server.Urls.First();

        public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>Steps on the phone's screen, shared by the job tests that link this file.</summary>
    public static class PhoneSteps
    {
        /// <summary>The number of the first element whose line ends with the text, else holds it.</summary>
        public static int Number(string screen, string element)
        {
            var lines = screen.Split('\n').Select(line => line.TrimEnd());
            var line = lines.FirstOrDefault(l => l.EndsWith(element)) ?? lines.FirstOrDefault(l => l.Contains(element)) ?? throw new InvalidOperationException("no '" + element + "' on\n" + screen);
            return int.Parse(line.Substring(0, line.IndexOf('.')).Trim());
        }

        public static string Tap(Phone phone, string element)
        {
            phone.Send("tap " + Number(phone.Screen(), element));
            return phone.Screen();
        }

        /// <summary>The first start's login: the terms agreed, the server's address, the user's credentials; the screen after Login.</summary>
        public static string LogIn(Phone phone, string url, string user, string password)
        {
            Tap(phone, ": Agree & Continue");
            phone.Send("type " + Number(Tap(phone, ": Login"), "(Type the Synergy address here)") + " " + url);
            var credentials = Tap(phone, ": Continue");
            phone.Send("type " + Number(credentials, "(Username)") + " " + user);
            phone.Send("type " + Number(credentials, "(Password)") + " " + password);
            return Tap(phone, ": Login");
        }
    }
}
