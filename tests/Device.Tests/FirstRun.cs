using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Device.Tests
{
    /// <summary>
    /// The apps run one at a time: each keeps its Forms application, its container and its data
    /// folder in statics while it runs.
    /// </summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection
    {
    }

    /// <summary>An app's first run on the phone, on an empty data folder.</summary>
    public static class FirstRun
    {
        /// <summary>
        /// Starts the app from its Android head, reads the first-run Welcome screen, taps its login
        /// button and reads the login choice that follows.
        /// </summary>
        public static void WelcomeLeadsToTheLoginChoice(string app)
        {
            var data = Path.Combine(Path.GetTempPath(), "cyvetix-device-tests-" + Guid.NewGuid().ToString("N"));
            using (var phone = Phone.Start(app, data))
            {
                var welcome = phone.Screen();
                Assert.Contains("End User license Agreement", welcome);

                phone.Send("tap " + Number(welcome, "tap: Agree & Continue"));

                var next = phone.Screen();
                Assert.DoesNotContain("Agree & Continue", next);
                Assert.Contains("tap: Login", next);
                Assert.Contains("tap: Use Demo", next);
                phone.Send("quit");
            }
        }

        /// <summary>The number of the screen's element that reads so.</summary>
        static int Number(string screen, string element)
        {
            var line = screen.Split('\n').Single(l => l.Contains(element));
            return int.Parse(line.Substring(0, line.IndexOf('.')).Trim());
        }
    }
}
