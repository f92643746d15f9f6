/*
 * Drives the account card's remarks view model and the account edit view model against a
 * repository whose REST client and binary data source both throw HttpRequestException, so every
 * save fails. The constructor sets up a bare Forms application and subscribes to alert messages,
 * collecting each message in _alerts and answering false; Dispose removes that subscription. A
 * proxy counts GoBack calls on the navigation service. The failing-save tests run a command
 * through Run and then check that exactly one alert appeared, no GoBack happened and the edited
 * text stayed. Another test checks that an AccountDetailsSaved message replaces the card's account
 * only when the Id matches.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Account.Accounts;
using TorveDor.Account.DataSources;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Repositories;
using TorveDor.Account.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Account.Tests;

/// <summary>The account card's remarks and its edit screen on a phone, against a server that cannot be reached.</summary>
[Collection("Forms")]
public class AccountCardEditTests : IDisposable
{
    /// <summary>
    /// Stands in for INavigationService through DispatchProxy.Create; every interface call ends up
    /// in Invoke.
    /// </summary>
    public class Navigation : DispatchProxy
    {
        public int Backs;

        /// <summary>
        /// Counts GoBack calls only; for a Task-returning method it returns an already completed
        /// Task so awaiting callers go on, and for any other method it returns null.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name == "GoBack")
                Backs++;
            return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
        }
    }

    /// <summary>
    /// Each upload and retrieve throws the same refused-connection error as the REST client, so
    /// remarks and attachments fail in the same way.
    /// </summary>
    private class Unreachable : IBinaryDataSource
    {
        public Task<bool> UploadBinaryData(Guid messageId, byte[] binaryData, IUploadProgress progressListener, CancellationTokenSource tokenSource) => throw new HttpRequestException("Connection refused");
        public Task<bool> UploadBinaryData(Guid messageId, string stringData, CancellationTokenSource tokenSource) => throw new HttpRequestException("Connection refused");
        public Task<string> RetrieveBinaryData(Guid messageId, CancellationToken cancellationToken) => throw new HttpRequestException("Connection refused");
        public Task<byte[]> RetrieveBinaryDataFile(Guid messageId, CancellationToken cancellationToken) => throw new HttpRequestException("Connection refused");
    }

    private readonly List<string> _alerts = new List<string>();
    private readonly INavigationService _navigation = DispatchProxy.Create<INavigationService, Navigation>();
    private readonly AccountRepository _repository;

    public AccountCardEditTests()
    {
        // Forms must be initialised, and Application.Current must hold these resources and a main
        // page, before the view models can be built and can show alerts.
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 } },
            MainPage = new ContentPage { IsPlatformEnabled = true }
        };
        // Answering false closes each alert at once, so a waiting command is not left blocked.
        MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName, (_, args) => { _alerts.Add(args.Message); args.SetResult(false); });
        var client = new FakeRestClient { Reply = _ => throw new HttpRequestException("Connection refused") };
        var dataSource = new AccountDataSource(new FakeConnection("http://127.0.0.1:5080", client), new TranslationEngine(), new FakeReachability(), null);
        _repository = new AccountRepository(dataSource, new AccountRepositoryTests.TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 } }, new Unreachable());
    }

    public void Dispose() => MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName);

    /// <summary>
    /// Every call builds an account with the same fixed Id, so two calls yield distinct objects
    /// that still count as the same account.
    /// </summary>
    private static Accounts.Account Polder(string remarks) => new Accounts.Account
    {
        Id = new Guid("00000000-0000-0000-0001-000000000002"),
        Properties = new List<IAccountProperty> { new AccountProperty<string> { Name = "Remarks", Value = remarks } },
        Actions = new List<AccountAction> { new AccountAction { Name = "Save" } }
    };

    private AccountCardRemarksViewModel Remarks(Accounts.Account account)
    {
        var remarks = new AccountCardRemarksViewModel(_navigation, _repository) { Parameter = new AccountCardGenericMonitorItem { Account = account } };
        // Attach wires the view model to its Parameter, which fills Remarks from the account.
        remarks.Attach(null);
        return remarks;
    }

    /// <summary>
    /// Queues the command on the main thread, then polls every 10 ms for up to 100 rounds (about
    /// one second) until an alert arrives, and waits 50 ms more so the steps after the alert can
    /// run.
    /// </summary>
    private async Task Run(System.Windows.Input.ICommand command)
    {
        Device.BeginInvokeOnMainThread(() => command.Execute(null));
        for (int i = 0; i < 100 && _alerts.Count == 0; i++) await Task.Delay(10);
        await Task.Delay(50);
    }

    [Fact]
    public async Task RemarksThatFailToUploadStayOnTheScreenWithTheirSaveButton()
    {
        var remarks = Remarks(Polder("Call before noon"));
        remarks.Remarks = "Call after noon";

        await Run(remarks.SaveCommand);

        Assert.Single(_alerts);
        Assert.Equal(0, ((Navigation)(object)_navigation).Backs);
        Assert.True(remarks.SmallSaveButtonVisible);
        Assert.Equal("Call after noon", remarks.Remarks);
    }

    [Fact]
    public void ACardKeepsItsAccountWhenAnotherAccountIsSaved()
    {
        var polder = Polder("Call before noon");
        var remarks = Remarks(polder);
        var other = Polder("Closed on Mondays");
        other.Id = new Guid("00000000-0000-0000-0001-000000000003");

        // The other account's Id ends in 3 rather than 2, so the card keeps polder and its
        // remarks.
        MessagingCenter.Send<BaseViewModel, Accounts.Account>(remarks, "AccountDetailsSaved", other);
        Assert.Same(polder, remarks.Parameter.Account);
        Assert.Equal("Call before noon", remarks.Remarks);

        // Same Id as polder, so this time the card takes the new object and shows its remarks.
        var saved = Polder("Call after noon");
        MessagingCenter.Send<BaseViewModel, Accounts.Account>(remarks, "AccountDetailsSaved", saved);
        Assert.Same(saved, remarks.Parameter.Account);
        Assert.Equal("Call after noon", remarks.Remarks);
    }

    [Fact]
    public async Task ASaveThatFailsOnTheServerIsShownAndTheEditorStays()
    {
        // The edit screen saves through the same failing repository; a failed save must alert once
        // and not go back.
        var edit = new EditAccountDetailsViewModel(_repository, _navigation, null) { Parameter = new EditAccountParameter { Account = Polder("Call before noon") } };

        await Run(edit.SaveCommand);

        Assert.Single(_alerts);
        Assert.Equal(0, ((Navigation)(object)_navigation).Backs);
    }
}
