/*
 * Runs real view models on an initialised Xamarin.Forms host, using the stores from
 * FieldServiceStores: the service order card, the hour and material line popups, and the request
 * inbox. Alerts are captured through MessagingCenter instead of being shown, and each is answered
 * with false at once. A saved line is seen through the "LineSaved" message, which completes a task
 * the tests await. Navigation is a DispatchProxy that only records method names. Many view model
 * steps run asynchronously, so the tests poll with short delays, capped at about two seconds,
 * until an alert, a navigation call or the expected lines appear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.ViewModels;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.Tests;
using DryIoc;
using Xamarin.Forms;
using Xunit;

namespace Calvetro.FieldService.Tests;

/// <summary>
/// Fixes number and date formatting to the invariant culture, so the labels do not depend on the
/// machine the tests run on.
/// </summary>
public class InvariantLocale : ILocale
{
    public CultureInfo GetLocale() => CultureInfo.InvariantCulture;
}

/// <summary>
/// Records where the screens go.
/// </summary>
public class RecordingNavigation : DispatchProxy
{
    /// <summary>
    /// Method names in the order they were called. The same proxy type also stands in for the
    /// request repository, where it records calls in the same way.
    /// </summary>
    public List<string> Calls { get; } = new List<string>();

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        Calls.Add(targetMethod.Name);
        // Task-returning methods get a completed task, so callers can await them; any other method
        // returns null.
        return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
    }
}

/// <summary>
/// A service order as its card shows it from the local database, the hour and material line
/// popups saving through the work repository, with the alerts they show, and the workflow inbox.
/// </summary>
[Collection("IoC")]
public class ScreenTests : IDisposable
{
    private readonly List<string> _alerts = new List<string>();
    /// <summary>
    /// RunContinuationsAsynchronously stops the awaiting test from resuming inside the view model's
    /// own message send.
    /// </summary>
    private readonly TaskCompletionSource<bool> _saved = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// A card with a job, header and division, shared by the popup tests; it is never written to
    /// the database.
    /// </summary>
    private readonly MainCard _card = new MainCard { JobDetailID = Guid.NewGuid(), JobHeaderID = "H1", Division = "100" };

    public ScreenTests()
    {
        // Forms is initialised with an Android activity and given an Application whose merged
        // dictionaries hold the theme values, before any screen is built.
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application();
        Application.Current.Resources.MergedDictionaries.Add(new CyveTix.App.Themes.Values());
        Application.Current.Resources.MergedDictionaries.Add(new CyveTix.App.Themes.FixedColors());
        // the app's own theme, as the start sets it
        ThemeHelper.SetTheme(ThemeHelper.Theme.Light, new FieldServiceApplicationInfo().GetCustomTheme(ThemeHelper.Theme.Light));
        // A platform-enabled main page sends its alerts at once as AlertSignalName messages, which
        // the subscription below catches.
        Application.Current.MainPage = new ContentPage { IsPlatformEnabled = true };
        // Each alert is stored as title|message and answered with false, so no dialog waits on a
        // user.
        MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName, (_, args) => { _alerts.Add(args.Title + "|" + args.Message); args.SetResult(false); });
        // Any popup that sends LineSaved completes _saved; later sends are ignored by
        // TrySetResult.
        MessagingCenter.Subscribe<BasePopupViewModel>(this, "LineSaved", _ => _saved.TrySetResult(true));
        IoC.Container = new Container();
        // Only the locale is registered here; every other collaborator is passed into the view
        // models directly.
        IoC.Container.RegisterInstance<ILocale>(new InvariantLocale());
    }

    /// <summary>
    /// MessagingCenter keeps subscriptions statically, so they outlive the test unless they are
    /// removed here.
    /// </summary>
    public void Dispose()
    {
        MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName);
        MessagingCenter.Unsubscribe<BasePopupViewModel>(this, "LineSaved");
        // A card of this test must not reload on another test's saved line, from a database that is gone.
        foreach (var order in Opened)
        {
            MessagingCenter.Unsubscribe<BasePopupViewModel>(order, "LineSaved");
        }
        Opened.Clear();
    }

    /// <summary>
    /// Every card opened through OpenOrder. The list is static so it spans test instances, and
    /// Dispose empties it once their subscriptions are dropped.
    /// </summary>
    private static readonly List<MainCardViewModel> Opened = new List<MainCardViewModel>();

    private async Task Alerted()
    {
        // Waits up to 200 rounds of 10 ms for the first alert and returns quietly on a timeout,
        // leaving the failure to the assert that follows.
        for (var i = 0; i < 200 && _alerts.Count == 0; i++)
        {
            await Task.Delay(10);
        }
    }

    [Fact]
    public async Task AnHourLineIsStoredLocallyFromItsStartForTheHoursChosen()
    {
        var stores = await FieldServiceStores.Create();
        var line = new HourLine { Id = Guid.NewGuid(), Quantity = 1, StartDate = new DateTime(2026, 12, 14, 9, 0, 0), EndDate = new DateTime(2026, 12, 14, 10, 0, 0), Status = Status.New };
        var hours = new HourLineViewModel(stores.Work, null, stores.Settings, stores.Info) { Parameter = new HourLineParameter { mainCard = _card, hourLine = line } };

        // Starting from 1, subtracting and then adding ends at a stored quantity of 2, so the
        // subtraction left 1 unchanged. The end time moves to the start plus two hours, from 10:00
        // to 11:00.
        hours.SubtractHourCommand.Execute(null);
        hours.AddHourCommand.Execute(null);
        hours.DoneCommand.Execute(null);
        // WaitAsync throws a TimeoutException if nothing sends LineSaved within five seconds.
        await _saved.Task.WaitAsync(TimeSpan.FromSeconds(5));

        var stored = await stores.Local.Connection.GetAsync<DBHourLine>(line.Id);
        Assert.Equal(2, stored.Quantity);
        Assert.Equal(new DateTime(2026, 12, 14, 9, 0, 0), stored.StartTime);
        Assert.Equal(new DateTime(2026, 12, 14, 11, 0, 0), stored.EndTime);
        // A line that was New before saving keeps the New status when it is first stored.
        Assert.Equal((int)Status.New, stored.Status);
    }

    [Fact]
    public async Task OnARealizedOrderTheLineIsReadOnlyAndTheMainLineIsNeverDeletable()
    {
        var stores = await FieldServiceStores.Create();
        // Local helper, so each popup is opened the same way with its own card and line.
        HourLineViewModel Open(MainCard card, HourLine line) => new HourLineViewModel(stores.Work, null, stores.Settings, stores.Info) { Parameter = new HourLineParameter { mainCard = card, hourLine = line } };
        var saved = new HourLine { Id = Guid.NewGuid(), Quantity = 1 };

        // A card marked ActualRealization makes the line read-only and hides delete, even for a
        // line that was already saved.
        var realized = Open(new MainCard { ActualRealization = true }, saved);
        // A main line stays editable but never shows a delete button.
        var mainLine = Open(_card, new HourLine { Id = Guid.NewGuid(), Quantity = 1, IsMainLine = true });
        var open = Open(_card, saved);

        Assert.False(realized.IsEditable);
        Assert.False(realized.IsDeleteButtonVisible);
        Assert.True(mainLine.IsEditable);
        Assert.False(mainLine.IsDeleteButtonVisible);
        Assert.True(open.IsDeleteButtonVisible);
    }

    [Fact]
    public async Task AnHourLineThatCannotReachTheServerStaysOpenWithTheReason()
    {
        var stores = await FieldServiceStores.Create();
        // With the local flag off, the repository goes through a data source whose reachability
        // reports no network.
        stores.Settings.SetBoolValue("FieldServiceLocal", false);
        var offline = new FieldServiceDataSource(new FakeConnection("http://127.0.0.1:5080", new FakeRestClient()), new TranslationEngine(), new FakeReachability { Status = CyveTix.Helpers.NetworkStatus.NotReachable }, null);
        var work = new Repositories.WorkRepository(offline, null, null, null, null, stores.Local, stores.Conflicts, stores.Settings, stores.Info, stores.SettingsDataSource);
        var line = new HourLine { Id = Guid.NewGuid(), Quantity = 1, StartDate = new DateTime(2026, 12, 14, 9, 0, 0), EndDate = new DateTime(2026, 12, 14, 10, 0, 0) };
        var hours = new HourLineViewModel(work, null, stores.Settings, stores.Info) { Parameter = new HourLineParameter { mainCard = _card, hourLine = line } };

        hours.DoneCommand.Execute(null);
        await Alerted();

        // Exactly one alert, titled with the save error; the popup stops loading, sends no
        // LineSaved, and the line is not written locally.
        Assert.StartsWith("Error saving hour line|", Assert.Single(_alerts));
        Assert.False(hours.IsLoading);
        Assert.False(_saved.Task.IsCompleted);
        Assert.Null(await stores.Local.Connection.FindAsync<DBHourLine>(line.Id));
    }

    [Fact]
    public async Task AMaterialLineNeedsItsPartTypeBeforeItIsStoredLocally()
    {
        var stores = await FieldServiceStores.Create();
        // The material popup takes the master data repository alongside the work repository.
        MaterialLineViewModel Open(MaterialLine line) => new MaterialLineViewModel(stores.Work, stores.MasterData, null, stores.Settings, stores.SettingsDataSource, stores.Info)
        {
            Parameter = new MaterialLineParameter { MainCard = _card, MaterialLine = line }
        };
        MaterialLine Line(string partType) => new MaterialLine { Id = Guid.NewGuid(), ItemId = Guid.NewGuid(), ItemCode = "VALVE-22", ItemDescription = "Valve 22 mm", WarehouseCode = "1", WarehouseDescription = "Van", PartType = partType, Quantity = 3 };
        var withoutPartType = Open(Line(null));
        var complete = Open(Line("E"));
        // Both popups are rebuilt and awaited before Done is pressed on either.
        await withoutPartType.Rebuild();
        await complete.Rebuild();

        // The popup without a part type goes first and its alert is awaited before the complete
        // one saves, so the single alert belongs to it.
        withoutPartType.DoneCommand.Execute(null);
        await Alerted();
        complete.DoneCommand.Execute(null);
        await _saved.Task.WaitAsync(TimeSpan.FromSeconds(5));

        // The alert has an empty title and a message naming the missing field; only the complete
        // line is stored, with status Changed.
        Assert.Equal("|Mandatory: Part type", Assert.Single(_alerts));
        var stored = Assert.Single(await stores.Local.Connection.Table<DBMaterialLine>().ToListAsync());
        Assert.Equal("VALVE-22", stored.ItemCode);
        Assert.Equal(3, stored.Quantity);
        Assert.Equal((int)Status.Changed, stored.Status);
    }

    /// <summary>
    /// Opens a card view model for a job with a recording navigation proxy. Attach(null) comes
    /// before the tests poll for what the card loads, and the card is kept in Opened so Dispose can
    /// drop its LineSaved subscription.
    /// </summary>
    private static MainCardViewModel OpenOrder(FieldServiceStores stores, Guid job, out RecordingNavigation navigation)
    {
        var navigationService = DispatchProxy.Create<INavigationService, RecordingNavigation>();
        // The proxy is both the interface and a RecordingNavigation, so the cast through object
        // reaches its Calls.
        navigation = (RecordingNavigation)(object)navigationService;
        var order = new MainCardViewModel(stores.Work, null, navigationService, stores.Settings, stores.Info, stores.SettingsDataSource)
        {
            Parameter = new MainCardParameter { Item = new ToDoItem(new DBTodoItem { JobDetailID = job, RequestColor = "#336699" }) }
        };
        order.Attach(null);
        Opened.Add(order);
        return order;
    }

    [Fact]
    public async Task AnOpenServiceOrderShowsItsHourAndMaterialLinesFromTheLocalDatabase()
    {
        var stores = await FieldServiceStores.Create();
        var job = Guid.NewGuid();
        await stores.Local.Connection.InsertAsync(new DBMainCard { JobDetailID = job, JobHeaderID = "H1", AccountName = "Harbour Works", RequestHID = 1042, StartDate = new DateTime(2026, 12, 14, 9, 0, 0), EndDate = new DateTime(2026, 12, 14, 11, 0, 0) });
        // The main hour line takes the job's id as its own Id and shares the card's header.
        await stores.Local.Connection.InsertAsync(new DBHourLine { Id = job, JobHeader = "H1", IsMainLine = true, ItemCode = "SERVICE", Quantity = 2 });
        await stores.Local.Connection.InsertAsync(new DBMaterialLine { Id = Guid.NewGuid(), LineReference = job, ItemCode = "VALVE-22", Quantity = 3 });
        // The deleted material line is left out, so the card shows two lines: the main hour line
        // and the other material line.
        await stores.Local.Connection.InsertAsync(new DBMaterialLine { Id = Guid.NewGuid(), LineReference = job, ItemCode = "GASKET", Quantity = 1, Status = (int)Status.Deleted });

        var order = OpenOrder(stores, job, out _);
        // Polls until the two lines appear or about two seconds pass.
        for (var i = 0; i < 200 && order.Lines.Count < 2; i++)
        {
            await Task.Delay(10);
        }

        Assert.Empty(_alerts);
        Assert.Equal(2, order.Lines.Count);
        Assert.Equal("Harbour Works", order.AccountNameLabel);
        // An order that is not realized reads OPEN and keeps its add button visible.
        Assert.Equal("OPEN", order.StatusLabel);
        Assert.True(order.AddButton.IsVisible);
        Assert.False(order.Overlay.IsRealized);
        Assert.Empty(_alerts);
    }

    [Fact]
    public async Task AServiceOrderNoLongerStoredSendsTheUserBackToTheList()
    {
        var stores = await FieldServiceStores.Create();

        // No card is stored for this random job id, so the card alerts and then calls GoBack.
        OpenOrder(stores, Guid.NewGuid(), out var navigation);
        for (var i = 0; i < 200 && !navigation.Calls.Contains("GoBack"); i++)
        {
            await Task.Delay(10);
        }

        // The alert text is matched exactly, wording included.
        Assert.Contains("|This service order is not available anymore. We go will go back and refresh the list", _alerts);
        Assert.Contains("GoBack", navigation.Calls);
    }

    [Fact]
    public async Task WorkingLocallyANewRequestFromTheInboxWaitsUntilItsTipIsDismissed()
    {
        var stores = await FieldServiceStores.Create();
        var container = new Container();
        var app = (App)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(App));
        // The app's own registrations are used, so the inbox resolves as it would in the app;
        // navigation and the request repository are then replaced by recording proxies.
        typeof(App).GetMethod("RegisterDependencies", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, new object[] { new DependencyRegistrator(container, new NavigationService()) });
        var navigationService = DispatchProxy.Create<INavigationService, RecordingNavigation>();
        container.RegisterInstance(navigationService);
        // The existing registration is removed first, so the proxy replaces the app's request
        // repository instead of sitting beside it.
        container.Unregister<TorveDor.Request.Repositories.IRequestRepository>();
        container.RegisterInstance(DispatchProxy.Create<TorveDor.Request.Repositories.IRequestRepository, RecordingNavigation>());
        container.RegisterInstance<CyveTix.Synergy.Interfaces.IApplicationInfo>(stores.Info);
        container.RegisterInstance<CyveTix.DataSources.Interfaces.ISettings>(stores.Settings);
        container.RegisterInstance<CyveTix.DataSources.Interfaces.ISettingsDataSource>(stores.SettingsDataSource);
        var inbox = (CyveTix.App.ViewModels.BaseClasses.BaseViewModel)container.Resolve<TorveDor.Request.ViewModels.IInboxViewModel>();
        var add = ((TorveDor.Request.ViewModels.InboxViewModel)inbox).AddButton.Command;
        var calls = ((RecordingNavigation)(object)navigationService).Calls;

        // When working locally, the first press only offers the tip and navigates nowhere; after
        // the tip is dismissed, the second press navigates once.
        add.Execute(null);
        Assert.Empty(calls);
        inbox.TipDismissed(Constants.FieldServiceTooltips.NewRequestWhenLocal);
        add.Execute(null);

        Assert.Equal(new[] { "NavigateTo" }, calls);
    }
}
