/*
 * Starts apps fresh on the simulated phone and walks their first screens. Tap finds an element by
 * the text its screen line ends with and taps its number. WebPage reads the HTML that the app's
 * pages show through a web view, so the terms can be compared with the texts FileReader loads. The
 * Phone collection's shared ServerFixture supplies the server that the login reaches.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using Device;
using DryIoc;
using Xamarin.Forms;
using Xunit;

namespace Login.Tests
{
    /// <summary>
    /// The first screens as a new user sees them: the terms linked on Welcome, and the demo, which
    /// can't be reached from here.
    /// </summary>
    [Collection("Phone")]
    public class WelcomeTermsAndDemoTests
    {
        private readonly ServerFixture _server;

        public WelcomeTermsAndDemoTests(ServerFixture server)
        {
            _server = server;
        }

        private static Phone Start(string app)
        {
            // Each phone gets its own new temp directory, so no earlier run's data is present.
            var phone = Phone.Start(app, Path.Combine(Path.GetTempPath(), "welcome-tests-" + Guid.NewGuid().ToString("N")));
            phone.Log = TextWriter.Null;
            return phone;
        }

        private static string Tap(Phone phone, string element)
        {
            // First throws when no line ends with the element; the number before the first dot is
            // tapped.
            var line = phone.Screen().Split('\n').Select(l => l.TrimEnd()).First(l => l.EndsWith(element));
            phone.Send("tap " + line.Substring(0, line.IndexOf('.')).Trim());
            return phone.Screen();
        }

        /// <summary>The page that the top web view shows.</summary>
        private static string WebPage()
        {
            string html = null;
            // Pages are read on the main thread. The candidates are the main page, then modal
            // pages, then navigation pages; of those holding a web view with HTML, the last one
            // wins.
            Instrumentation.RunOnMainSync(() =>
            {
                var main = Forms.CurrentApplication.MainPage;
                html = main.Navigation.ModalStack.Concat(main.Navigation.NavigationStack).Prepend(main)
                    .Select(page => (Find(page)?.Source as HtmlWebViewSource)?.Html).LastOrDefault(h => h != null);
            });
            return html;
        }

        /// <summary>
        /// Depth-first search through logical children: returns the element itself if it is a
        /// WebView, otherwise the first one found below it.
        /// </summary>
        private static WebView Find(Element element) => element as WebView
            ?? ((IElementController)element).LogicalChildren.Select(Find).FirstOrDefault(web => web != null);

        [Fact]
        public void TheTermsLinkedOnWelcomeShowTheSamePagesAsSettings()
        {
            using (var phone = Start("expenses"))
            {
                Tap(phone, ": End User license Agreement");
                var info = IoC.Container.Resolve<ICoreApplicationInfo>();
                // The EULA opened from Welcome must equal the one FileReader loads for the app's
                // info.
                Assert.Equal(FileReader.LoadEula(info), WebPage());
                phone.Send("back");
                Tap(phone, ": Privacy Statement");
                Assert.Equal(FileReader.LoadPrivacyStatement(info), WebPage());
            }
        }

        [Fact]
        public void ADemoThatCantBeReachedSaysSoAndALoginAfterItReachesTheServer()
        {
            using (var phone = Start("synergy"))
            {
                Tap(phone, ": Agree & Continue");
                // Use Demo fails with this message when the demo environment can't be reached.
                Assert.Contains("The Demo environment could not be reached", Tap(phone, ": Use Demo"));
                Tap(phone, "button: Ok");

                var screen = Tap(phone, ": Login");
                // The address field is found by its placeholder text, and the fixture's server
                // address is typed into it.
                var address = screen.Split('\n').First(l => l.EndsWith("(Type the Synergy address here)"));
                phone.Send("type " + address.Substring(0, address.IndexOf('.')).Trim() + " " + _server.Url);
                screen = Tap(phone, ": Continue");
                // After Continue, the user name and password fields are found by placeholder on
                // the same screen; Split('.')[0] takes the element number as Substring does above.
                phone.Send("type " + screen.Split('\n').First(l => l.EndsWith("(Username)")).Split('.')[0].Trim() + " jdevries");
                phone.Send("type " + screen.Split('\n').First(l => l.EndsWith("(Password)")).Split('.')[0].Trim() + " harbour1");
                // Seeing the menu button shows that the login reached the server and finished.
                Assert.Contains("menu: open the menu", Tap(phone, ": Login"));
            }
        }
    }
}
