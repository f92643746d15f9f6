/*
 * Drives the item list, the chat item picker and the two item cards against a recording repository
 * whose answers the test sets. The repository logs each call as text, so each test can assert the
 * exact order of queries, and it picks a page by the running call count. Stub proxies answer
 * interface calls from a dictionary keyed by member name, or otherwise with default values. The
 * image engine stub records the codes it is asked for. The constructor sets up Forms, the theme
 * resources and a fresh container before each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.Synergy.Interfaces;
using DryIoc;
using TorveDor.Item.Handlers;
using TorveDor.Item.Models;
using TorveDor.Item.Repositories;
using TorveDor.Item.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Item.Tests;

/// <summary>
/// Answers from what the test sets, and records each call by name and argument.
/// </summary>
public class FakeItemRepository : IItemRepository
{
    /// <summary>
    /// Calls grows across every member, including the item fetch and the opening log, so the order
    /// of all calls can be asserted together.
    /// </summary>
    public List<string> Calls { get; } = new List<string>();
    public InventoryItem Item { get; set; }
    /// <summary>
    /// Receives the 1-based number of calls so far, counting the current one, and returns that
    /// call's page.
    /// </summary>
    public Func<int, List<InventoryItem>> Page { get; set; } = _ => new List<InventoryItem>();

    private Task<List<InventoryItem>> Answer(string call)
    {
        Calls.Add(call);
        // The call is added before Page runs, so the first call gets 1. GetItemByCode also counts,
        // which shifts the numbers of later calls.
        return Task.FromResult(Page(Calls.Count));
    }

    public Task<List<InventoryItem>> GetItems(string searchTerm) => Answer("search " + searchTerm);
    public Task<List<InventoryItem>> GetNextItems(string searchTerm) => Answer("next search " + searchTerm);
    public Task<List<InventoryItem>> GetItems() => Answer("all");
    public Task<List<InventoryItem>> GetNextItems() => Answer("next all");
    public Task<List<InventoryItem>> GetRecentItems() => Answer("recent");
    public Task<List<InventoryItem>> GetRecentNextItems() => Answer("next recent");

    public Task<InventoryItem> GetItemByCode(string itemCode)
    {
        Calls.Add("item " + itemCode);
        return Task.FromResult(Item);
    }

    /// <summary>
    /// Only records the call, so the card tests can see that the opening was logged.
    /// </summary>
    public void RegisterItemOpened(string itemId) => Calls.Add("opened " + itemId);
    public void Cancel() => Calls.Add("cancel");
}

/// <summary>
/// An interface's stand-in that answers from Answers by member name, else with default values
/// (completed tasks).
/// </summary>
public class Stub<T> : DispatchProxy where T : class
{
    private Dictionary<string, object> _answers;

    /// <summary>
    /// A null dictionary becomes an empty one, so Invoke can always look it up.
    /// </summary>
    public static T With(Dictionary<string, object> answers = null)
    {
        var proxy = Create<T, Stub<T>>();
        ((Stub<T>)(object)proxy)._answers = answers ?? new Dictionary<string, object>();
        return proxy;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        // The lookup is by name only, so overloads share one answer. A Func<object[], object> is
        // run with the call's arguments, and any other value is returned as it is.
        if (_answers.TryGetValue(method.Name, out var answer))
            return answer is Func<object[], object> compute ? compute(args) : answer;
        var type = method.ReturnType;
        if (type == typeof(Task))
            return Task.CompletedTask;
        // For Task<T>, FromResult<T> is called through reflection with null, which gives a
        // completed task holding default(T).
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { null });
        // Other value types get their default instance, and void and reference types get null.
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}

/// <summary>
/// The item list, the chat picker and the item cards: which items they ask for, how they page
/// them, what a tap hands on, and what the cards show.
/// </summary>
[Collection("IoC")]
public class ItemViewModelTests
{
    private readonly FakeItemRepository _repository = new FakeItemRepository();
    /// <summary>
    /// Holds the item codes the image engine was asked to load, in order.
    /// </summary>
    private readonly List<string> _imagesAskedFor = new List<string>();

    public ItemViewModelTests()
    {
        // Forms is initialised and the theme dictionaries are merged into a new application's
        // resources before any view model is built.
        Forms.Init(new Android.App.Activity(), null);
        var resources = new Application().Resources.MergedDictionaries;
        resources.Add(new CyveTix.App.Themes.Values());
        resources.Add(new CyveTix.App.Themes.LightTheme());
        CyveTix.App.IoC.Container = new DryIoc.Container();
        // Two image engine interfaces are registered: the data sources one answers with defaults,
        // and the app one records the code and returns a fixed four-byte array.
        CyveTix.App.IoC.Container.RegisterInstance(Stub<CyveTix.DataSources.Interfaces.IImageEngine>.With());
        CyveTix.App.IoC.Container.RegisterInstance(Stub<IImageEngine>.With(new Dictionary<string, object>
        {
            ["LoadItemImageAsync"] = (Func<object[], object>)(args =>
            {
                _imagesAskedFor.Add((string)args[0]);
                return Task.FromResult(new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            })
        }));
    }

    /// <summary>
    /// Items(7, 21) gives I21 to I27, described "Item 21" to "Item 27".
    /// </summary>
    private static List<InventoryItem> Items(int count, int from = 1) =>
        Enumerable.Range(from, count).Select(i => new InventoryItem { ItemCode = "I" + i, Description = "Item " + i }).ToList();

    [Fact]
    public void ItemList_ShowsRecentItemsPageByPage_UntilAShortPage()
    {
        // Call 1 returns a full page of 20 and call 2 a short page of 7. 20 + 7 = 27 items, and
        // the short page ends the list.
        _repository.Page = call => call == 1 ? Items(20) : Items(7, 21);
        var list = new ItemListViewModel(null, _repository);
        list.Attach(null);

        // A full page of 20 leaves the list open for another page.
        Assert.False(list.IsEndOfList);
        list.NextPageCommand.Execute(null);
        Assert.True(list.IsEndOfList);
        // Once the list has ended this makes no further repository call, so Calls stays at two.
        list.NextPageCommand.Execute(null);

        Assert.Equal(new[] { "recent", "next recent" }, _repository.Calls);
        Assert.Equal(27, list.ItemList.Count);
        // SubLabel shows the item's Description.
        Assert.Equal(("I21", "Item 21"), (list.ItemList[20].ItemCode, list.ItemList[20].SubLabel));
        Assert.False(list.NoDataFound);
    }

    [Fact]
    public void ItemList_ASearchReplacesTheList_AndItsNextPageContinuesTheSearch()
    {
        // Call 1 (recent) gives 3 items, call 2 (search) gives I50 to I69, and call 3 (next
        // search) gives nothing, which ends the list.
        _repository.Page = call => call == 1 ? Items(3) : call == 2 ? Items(20, 50) : new List<InventoryItem>();
        var list = new ItemListViewModel(null, _repository);
        list.Attach(null);

        // The surrounding spaces are trimmed, so the search is sent as "pump".
        list.SearchOverlay.SearchText = " pump ";
        list.SearchOverlay.SearchAllCommand.Execute(null);
        list.NextPageCommand.Execute(null);

        Assert.Equal(new[] { "recent", "search pump", "next search pump" }, _repository.Calls);
        // The search result replaces the 3 recent items, and the empty next page adds none.
        Assert.Equal(20, list.ItemList.Count);
        Assert.Equal("I50", list.ItemList[0].ItemCode);
        Assert.True(list.IsEndOfList);
    }

    [Fact]
    public void ItemList_AFailedPageKeepsTheItems_AndStopsAskingForMore()
    {
        // a page sends its alerts to the platform only once it is shown
        Application.Current.MainPage = new ContentPage { IsPlatformEnabled = true };
        // Captures the alert arguments that the list's error message sends through
        // MessagingCenter.
        Xamarin.Forms.Internals.AlertArguments alert = null;
        MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName, (_, args) => alert = args);
        // The second call throws, so the first next page fails.
        _repository.Page = call => call == 1 ? Items(20) : throw new InvalidOperationException("offline");
        var list = new ItemListViewModel(null, _repository);
        list.Attach(null);

        list.NextPageCommand.Execute(null);
        // After the failure the list has ended, so this second request makes no call.
        list.NextPageCommand.Execute(null);

        Assert.Contains("offline", alert?.Message ?? string.Empty);
        // Completes the alert's pending result, and the unsubscribe removes this test's handler
        // from the static MessagingCenter.
        alert.SetResult(false);
        MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName);
        Assert.Equal(new[] { "recent", "next recent" }, _repository.Calls);
        Assert.Equal(20, list.ItemList.Count);
        Assert.True(list.IsEndOfList);
    }

    [Fact]
    public void ChatHandler_OpensThePicker_WhichSearchesOnlyForATerm_AndHandsOnTheTappedItemsCode()
    {
        // Call 2 gives I30 and I31, and every other call gives only I1, so the final recent load
        // leaves I1 first.
        _repository.Page = call => call == 2 ? Items(2, 30) : Items(1);
        var picker = new ChatAddItemViewModel(_repository);
        // The picker is registered so that the handler can resolve this same instance.
        CyveTix.App.IoC.Container.RegisterInstance<IChatAddItemViewModel>(picker);
        var handler = new ItemChatHandler();
        (object Sender, EntityResult Result) picked = default;
        handler.EntityHandled += (sender, result) => picked = (sender, result);
        // The navigation proxy does nothing, so Attach is called by hand to load the picker.
        handler.SelectEntity(Stub<INavigationService>.With());
        picker.Attach(null);

        picker.SearchOverlay.SearchText = "bolt";
        picker.SearchOverlay.SearchAllCommand.Execute(null);
        picker.SearchOverlay.SearchText = "";
        // Empty search text reloads recent items and does not search for an empty term.
        picker.SearchOverlay.SearchAllCommand.Execute(null);

        Assert.Equal(new[] { "recent", "search bolt", "recent" }, _repository.Calls);
        Assert.Equal(ChatAttachmentType.Item, handler.Type);
        // Tapping raises EntityHandled from the handler with the item's code as Identifier.
        picker.TapItemCommand.Execute(picker.ItemList[0]);
        Assert.Same(handler, picked.Sender);
        Assert.Equal(("I1", ChatAttachmentType.Item), (picked.Result.Identifier, picked.Result.Type));
        Assert.False(picker.IsDataLoading);
    }

    [Fact]
    public void ItemCard_ShowsTheItemOfItsParameter_WithItsPicture_AndKeepsItsFieldsWhenNoneIsFound()
    {
        _repository.Item = new InventoryItem { ItemCode = "P-2", Description = "Pump", Note = "heavy" };
        var card = new ItemCardViewModel(_repository) { Parameter = "P-2" };
        card.Attach(null);

        // The second card's fetch returns null.
        _repository.Item = null;
        var empty = new ItemCardViewModel(_repository) { Parameter = "NONE" };
        empty.Attach(null);

        Assert.Equal(new[] { "item P-2", "item NONE" }, _repository.Calls);
        Assert.Equal(("P-2", "Pump", "heavy"), (card.ItemCode, card.ItemDescription, card.Note));
        Assert.NotNull(card.ItemImage);
        // Only the found item's picture is requested, because the empty card asks for none.
        Assert.Equal(new[] { "P-2" }, _imagesAskedFor);
        Assert.Null(empty.ItemCode);
        Assert.Null(empty.ItemImage);
    }

    [Fact]
    public void ItemCardFull_ShowsPriceAndOwner_LogsTheOpening_AndFiltersItsMonitorsByTheItem()
    {
        _repository.Item = new InventoryItem { ItemCode = "P-2", Description = "Pump", SalesCurrency = "EUR", SalesPrice = 12.5, OwnerPersonName = "Dee", TextDescription = "long" };
        var documents = new MonitorItem { Identifier = "Document", Caption = "Documents" };
        var requests = new MonitorItem { Identifier = "Request", Caption = "Requests" };
        var card = new ItemCardFullViewModel(_repository, Stub<INavigationService>.With(), Stub<IApplicationInfo>.With())
        {
            Parameter = "P-2",
            MonitorItems = new List<MonitorItem> { documents, requests }
        };
        card.Attach(null);
        // Each tap fills the parameters of the monitor behind that cell before it opens.
        card.MonitorTapCommand.Execute(card.MonitorCells[0]);
        card.MonitorTapCommand.Execute(card.MonitorCells[1]);

        // The opening is logged after the item has been fetched.
        Assert.Equal(new[] { "item P-2", "opened P-2" }, _repository.Calls);
        Assert.Equal(("P-2", "Pump", "Dee", "long"), (card.ItemCode, card.ItemDescription, card.ItemOwner, card.TextDescription));
        // The price is the currency, a space and the amount in "F" format for the current culture.
        Assert.Equal("EUR " + 12.5.ToString("F"), card.ItemPrice);
        Assert.Equal("P-2", documents.Parameters[MonitorParameters.ItemCode]);
        Assert.Equal(("Item", "P-2"), (requests.Parameters[MonitorParameters.EntityName], requests.Parameters[MonitorParameters.EntityValue]));
    }
}
