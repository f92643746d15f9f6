/*
 * Checks how a card's monitor tiles respond to a tap on each device form. TestCardViewModel fills
 * the base card with two tiles and keeps whatever the tablet tap handler receives in Details. The
 * test runs a phone card, then switches Device to tablet and runs a second card against the same
 * navigation fake. Host.Start sets the idiom to phone again for every test.
 */
using System.Collections.Generic;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace CyveTix.Synergy.Tests
{
    /// <summary>
    /// Gives the base card two tiles and turns the tablet tap into a readable Details property, so
    /// the test can see what the detail area would show.
    /// </summary>
    public class TestCardViewModel : BaseCardViewModel
    {
        public TestCardViewModel(INavigationService navigationService, IApplicationInfo applicationInfo)
            : base(navigationService, applicationInfo)
        {
            // Two tiles let a tap on index 1 be told apart from tile 0, which a tablet shows
            // before any tap.
            MonitorItems = new List<MonitorItem> { new MonitorItem { Caption = "Contacts" }, new MonitorItem { Caption = "Requests" } };
        }

        public MonitorItem Details { get; private set; }

        public void Build() => BuildCard(true);

        protected override void HandleMonitorTapCommandForTablet(MonitorItem item) => Details = item;

        protected override Dictionary<string, object> GetParametersForMonitor(MonitorItem item) => new Dictionary<string, object>();
    }

    public class CardTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own Forms host
        /// and fakes.
        /// </summary>
        private readonly Host _host = Host.Start();
        private readonly Fake<INavigationService> _navigation = Fake<INavigationService>.Create();

        // A phone opens a tapped tile as its own screen; a tablet shows the first tile, then each
        // tapped one, in the card's detail area.
        [Fact]
        public void MonitorTile_OpensAScreenOnAPhone_AndTheDetailAreaOnATablet()
        {
            var card = new TestCardViewModel(_navigation.Object, Fake<IApplicationInfo>.Create().Object);
            card.Build();
            card.MonitorTapCommand.Execute(card.MonitorCells[1]);
            Assert.True(_navigation.Called("NavigateTo"));
            // Details is still null, which shows the tablet handler was never reached on a phone.
            Assert.Null(card.Details);

            // The idiom is switched before the second card is built, and set back at the end
            // because Device is static and shared with later tests.
            Device.SetIdiom(TargetIdiom.Tablet);
            var tablet = new TestCardViewModel(_navigation.Object, Fake<IApplicationInfo>.Create().Object);
            // The phone tap's NavigateTo is still recorded on the shared fake, so it is cleared
            // before the tablet's absence of navigation is checked.
            _navigation.Calls.Clear();
            tablet.Build();
            Assert.Same(tablet.MonitorItems[0], tablet.Details);
            tablet.MonitorTapCommand.Execute(tablet.MonitorCells[1]);
            Assert.Same(tablet.MonitorItems[1], tablet.Details);
            Assert.True(tablet.MonitorCells[1].HighlightVisible);
            Assert.False(_navigation.Called("NavigateTo"));
            Device.SetIdiom(TargetIdiom.Phone);
        }
    }
}
