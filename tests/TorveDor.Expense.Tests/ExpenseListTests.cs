/*
 * Checks that tapping a claim in the expense list whose card cannot be loaded shows the loader's
 * error message as an alert and clears the cell's busy flag. The constructor replaces the IoC
 * container with a new one and registers FailingLoader under the "Expense" key. It then sets up a
 * Forms application with the resources the list needs and collects alert messages in _alerts. The
 * test taps a cell and polls until an alert arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Helpers;
using DryIoc;
using TorveDor.Expense.Cells.CellModels;
using TorveDor.Expense.ViewModels;
using TorveDor.Request.Models;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Expense.Tests;

/// <summary>
/// A claim loader that fails, as it does when the server answers with an error.
/// </summary>
public class FailingLoader : IEntityLoader<Guid>
{
    /// <summary>
    /// The expression-bodied throw raises the exception at the moment of the call rather than
    /// returning a faulted task.
    /// </summary>
    public Task<Type> LoadEntityCard(Guid id) => throw new InvalidOperationException("The claim could not be read");

    public Task<Type> LoadEntityCard(Guid id, string identifier) => LoadEntityCard(id);

    public Task<Tuple<Type, Guid>> LoadNewEntityCard(List<object> prefillData) => throw new NotSupportedException();

    public Task<Tuple<Type, Guid>> LoadNewEntityCard(List<object> prefillData, string identifier) => throw new NotSupportedException();
}

/// <summary>
/// The list of claims, where a tapped claim opens on its card.
/// </summary>
[Collection("IoC")]
public class ExpenseListTests : IDisposable
{
    private readonly List<string> _alerts = new List<string>();

    public ExpenseListTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        IoC.Container = new Container();
        // The list resolves its claim loader by the key "Expense", so this registration sends the
        // tap to FailingLoader.
        IoC.Container.RegisterInstance<IEntityLoader<Guid>>(new FailingLoader(), serviceKey: "Expense");
        Application.Current = new Application { MainPage = new ContentPage { IsPlatformEnabled = true } };
        Application.Current.Resources = new ResourceDictionary { { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 }, { "Yellow", Color.Yellow } };
        MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName, (_, args) => { _alerts.Add(args.Message); args.SetResult(false); });
    }

    public void Dispose()
    {
        MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName);
    }

    [Fact]
    public async Task AClaimWhoseCardFailsToLoadTellsTheUserWhy()
    {
        // The list is built with null for its first two arguments; the tap path tested here uses
        // neither of them.
        var list = new ExpenseListViewModel(null, null, FakeApplicationInfo.Create("7"));
        var cell = new ExpenseListCellModel(new RequestListItem { RequestId = Guid.NewGuid(), Description = "Train to Utrecht" });

        list.TapCommand.Execute(cell);
        // Polls every 10 ms for up to 50 rounds (about half a second), because the tap loads the
        // card asynchronously.
        for (int i = 0; i < 50 && _alerts.Count == 0; i++) await Task.Delay(10);

        Assert.Equal("The claim could not be read", Assert.Single(_alerts));
        // The busy flag must be reset on failure, or the cell would stay in its action state.
        Assert.False(cell.IsDoingAction);
    }
}
