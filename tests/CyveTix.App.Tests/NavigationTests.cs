using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.Pin;
using CyveTix.App.Views;
using CyveTix.DataSources.Interfaces;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace CyveTix.App.Tests;

public interface IFirstViewModel { }
public interface IDetailViewModel { }
public interface ISheetViewModel { }
public interface IOrderCardViewModel { }

/// <summary>
/// One view model under three interfaces, so the welcome, startup and first screens all resolve to
/// the same kind of page.
/// </summary>
public class FirstViewModel : BaseViewModel, IFirstViewModel, IWelcomeViewModel, IStartupViewModel { }

public class DetailViewModel : BaseViewModel, IDetailViewModel
{
    public string Parameter { get; set; }
    public int Initialized { get; private set; }
    public bool Destroyed { get; private set; }
    /// <summary>
    /// A count rather than a flag, so a test can tell that OnInitialized ran exactly once.
    /// </summary>
    protected override void OnInitialized() => Initialized++;
    public override void OnViewDestroyed() => Destroyed = true;
}

public class SheetViewModel : BasePopupViewModel, ISheetViewModel
{
    public bool Destroyed { get; private set; }
    public override void OnViewDestroyed() => Destroyed = true;
}

public class OrderCardViewModel : BaseViewModel, IOrderCardViewModel
{
    public int Parameter { get; set; }
    public List<MonitorItem> MonitorItems { get; set; }
}

public class OrderEntity : CalvetroEntity
{
    public override string EntityName => "Order";
}

public class TestView : ContentView { }

public class InvariantLocale : ILocale
{
    public CultureInfo GetLocale() => CultureInfo.InvariantCulture;
}

/// <summary>
/// The platform part of the start: the device's settings and locale.
/// </summary>
public class TestSetup : PlatformSetup
{
    /// <summary>
    /// Passing an existing MemorySettings lets a second start read what the first one stored, which
    /// is how the PIN test restarts the app.
    /// </summary>
    public TestSetup(MemorySettings settings = null)
    {
        Settings = settings ?? new MemorySettings();
    }

    public MemorySettings Settings { get; }

    protected override void RegisterDependencies(IDependencyRegistrator registrator)
    {
        registrator.RegisterInstance<ISettings>(Settings);
        registrator.RegisterInstance<ILocale>(new InvariantLocale());
    }

    protected override string GetAppVersion() => "1.0";
}

/// <summary>
/// An app on the framework with test screens registered the way modules register theirs.
/// </summary>
public class TestApp : CalvetroApplication
{
    public TestApp(PlatformSetup setup)
    {
        InitializeComponent();
        // Init calls RegisterDependencies below, so Registrator is already set when the
        // constructor returns.
        Init(setup, new TestApplicationInfo(new List<IMenuItem>()));
    }

    /// <summary>
    /// Kept so tests can register more screens or entities after the app has started.
    /// </summary>
    public IDependencyRegistrator Registrator { get; private set; }

    public INavigationService Navigation => _navigationService;

    protected override Dictionary<string, string> ProvideTerms() => new Dictionary<string, string>();

    protected override void RegisterProductDependencies(IDependencyRegistrator registrator) { }

    protected override void RegisterDependencies(IDependencyRegistrator registrator)
    {
        Registrator = registrator;
        registrator.RegisterViewModel<IWelcomeViewModel, FirstViewModel, TestView>();
        registrator.RegisterViewModel<IStartupViewModel, FirstViewModel, TestView>();
        registrator.RegisterViewModel<IFirstViewModel, FirstViewModel, TestView>();
        registrator.RegisterViewModel<IDetailViewModel, DetailViewModel, TestView>();
        registrator.RegisterPopupViewModel<ISheetViewModel, SheetViewModel, TestView>();
    }

    public override Task<int> GetMenuCounter(string identifier) => Task.FromResult(0);
}

/// <summary>
/// The framework's navigation on the Android host stand-in: start, the stack, popups, entity cards
/// and the PIN lock.
/// </summary>
[Collection("IoC")]
public class NavigationTests
{
    /// <summary>
    /// newDevice false keeps the previous data folder, so the files from the last start remain
    /// alongside the reused settings.
    /// </summary>
    private static TestApp Start(TestSetup setup = null, bool newDevice = true)
    {
        Forms.Init(new Android.App.Activity(), null);
        if (newDevice)
        {
            Xamarin.Essentials.Host.DataFolder.Location = Path.Combine(Path.GetTempPath(), "cyvetix-app-tests-" + Guid.NewGuid());
        }
        return new TestApp(setup ?? new TestSetup());
    }

    /// <summary>
    /// Reads the view model of the visible page: the navigation page's current page when MainPage
    /// is a NavigationPage, otherwise MainPage itself. It gives null when the binding context isn't
    /// a BaseViewModel.
    /// </summary>
    private static BaseViewModel Top(TestApp app) =>
        ((app.MainPage as NavigationPage)?.CurrentPage ?? app.MainPage)?.BindingContext as BaseViewModel;

    [Fact]
    public async Task FirstRun_ShowsWelcome_PushPassesTheParameter_BackEndsTheScreen()
    {
        var app = Start();
        Assert.IsType<FirstViewModel>(Top(app));
        // The first screen's registered TestView is hosted inside a PageView as its CurrentView.
        Assert.IsType<TestView>(((PageView)app.NavigationPage.CurrentPage).CurrentView);

        await app.Navigation.NavigateTo<IDetailViewModel>("42");
        var detail = Assert.IsType<DetailViewModel>(Top(app));
        Assert.Equal("42", detail.Parameter);
        // The parameter set and one OnInitialized call show the push initialised the view model
        // exactly once.
        Assert.Equal(1, detail.Initialized);
        // GetPreviousPage is expected to return the view model of the page under the top one.
        Assert.IsType<FirstViewModel>(app.Navigation.GetPreviousPage());

        await app.Navigation.GoBack();
        Assert.IsType<FirstViewModel>(Top(app));
        // Going back should call OnViewDestroyed on the popped view model.
        Assert.True(detail.Destroyed);
    }

    [Fact]
    public async Task Popup_ShowsTheViewModelAndClosesItself()
    {
        var app = Start();
        app.Navigation.ShowPopUp<ISheetViewModel>();
        // ShowPopUp isn't awaited; the new popup is read from the top of the global popup stack.
        var popup = PopupNavigation.Instance.PopupStack.Last();
        var sheet = Assert.IsType<SheetViewModel>(popup.BindingContext);

        await sheet.Close(false);
        Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
        Assert.True(sheet.Destroyed);
    }

    [Fact]
    public async Task EntityCard_OpensByEntityName()
    {
        var app = Start();
        var monitorItems = new List<MonitorItem> { new MonitorItem { Identifier = "Lines" } };
        // The entity is registered after start through the kept Registrator, with its card screen
        // given by the CardConfiguration type arguments.
        app.Registrator.RegisterEntity(new OrderEntity { CardConfiguration = new CardConfiguration<IOrderCardViewModel, OrderCardViewModel, TestView>(monitorItems) });

        Assert.True(NavigationService.CanNavigateToEntity("Order"));
        Assert.False(NavigationService.CanNavigateToEntity("Invoice"));

        await app.Navigation.NavigateToEntity("Order", 7);
        var card = Assert.IsType<OrderCardViewModel>(Top(app));
        Assert.Equal(7, card.Parameter);
        // The same list instance, not a copy, is expected to reach the card.
        Assert.Same(monitorItems, card.MonitorItems);
    }

    /// <summary>
    /// Presses one digit button at a time through ButtonCommand. The unlock screen must be MainPage
    /// at that moment, or IsType fails.
    /// </summary>
    private static void TypePin(string pin)
    {
        var unlock = Assert.IsType<UnlockPinViewModel>(Application.Current.MainPage.BindingContext);
        foreach (var digit in pin)
        {
            unlock.ButtonCommand.Execute(digit.ToString());
        }
    }

    [Fact]
    public async Task Pin_LocksAtStart_AndAgainAfterASleepOfMoreThanTwoMinutes()
    {
        var setup = new TestSetup();
        Start(setup);
        // Resolved from the container the first start left in IoC.Container.
        var settings = IoC.Container.Resolve<ICoreSettings>();
        settings.FirstRunShown = true;
        await settings.SetPINCode("1234");

        // A second start over the same settings and data folder, so the stored PIN and first-run
        // flag make the app open locked.
        var app = Start(new TestSetup(setup.Settings), newDevice: false);
        Assert.IsType<UnlockPinViewModel>(app.MainPage.BindingContext);
        TypePin("1234");
        Assert.IsType<FirstViewModel>(app.MainPage.BindingContext);

        app.Navigation.SetNavigationPage<IDetailViewModel>();
        var unlockedPage = app.MainPage;
        app.Initialized = true;
        app.SendSleep();
        // Moving the private _suspendTime three minutes back makes the resume see a sleep longer
        // than two minutes without waiting.
        typeof(CalvetroApplication).GetField("_suspendTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, DateTime.Now.AddMinutes(-3));
        app.SendResume();
        Assert.IsType<UnlockPinViewModel>(app.MainPage.BindingContext);

        TypePin("1111");
        // A wrong PIN leaves the lock screen up.
        Assert.IsType<UnlockPinViewModel>(app.MainPage.BindingContext);
        TypePin("1234");
        // After unlocking, the exact page showing before the sleep is expected back, still with
        // the detail screen on top.
        Assert.Same(unlockedPage, app.MainPage);
        Assert.IsType<DetailViewModel>(Top(app));
    }
}
