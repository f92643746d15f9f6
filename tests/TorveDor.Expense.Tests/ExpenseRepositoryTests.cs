/*
 * Reads the expense repository's requests and items through the real entity data source and a
 * recording client. The application info is a DispatchProxy that answers only the settings getter,
 * with a collection holding the claim request type the test chooses. The repository reads that
 * setting when constructed, so a non-numeric value fails there. The tests cover the list query and
 * paging, an empty claim type and an invalid one.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using CyveTix.Tests;
using TorveDor.Expense.Repositories;
using Xunit;

namespace TorveDor.Expense.Tests;

/// <summary>
/// The application as the expense repository reads it: only the ExpenseClaimRequestType setting.
/// </summary>
public class FakeApplicationInfo : DispatchProxy
{
    /// <summary>
    /// Holds the one setting Create adds; every settings read on the proxy returns this same
    /// collection.
    /// </summary>
    public SynergySettingsCollection Settings { get; } = new SynergySettingsCollection();

    public static IApplicationInfo Create(string expenseClaimRequestType)
    {
        // DispatchProxy.Create returns an object that is both IApplicationInfo and
        // FakeApplicationInfo; the cast through object reaches the settings.
        var info = DispatchProxy.Create<IApplicationInfo, FakeApplicationInfo>();
        ((FakeApplicationInfo)(object)info).Settings.Add(new SynergySetting { Name = "ExpenseClaimRequestType", Value = expenseClaimRequestType });
        return info;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        if (targetMethod.Name == "get_SynergySettings")
        {
            return Settings;
        }
        // Every other member gives a default value, or null for void and reference types.
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }
}

public class ExpenseRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly SynergyDataSource _dataSource;

    /// <summary>
    /// One request row and a __next URL whose skiptoken the next-page call must send.
    /// </summary>
    private const string FirstPage = "{\"d\":{\"results\":[" +
        "{\"ID\":\"0c2e4a56-1f3b-4d7e-9a8b-3c4d5e6f7a01\",\"Description\":\"Train to Utrecht\",\"Status\":2,\"StatusDescription\":\"Submitted\"}]," +
        "\"__next\":\"http://127.0.0.1:5080/services/calvetro.entity.rest.svc/RequestSearchList?$skiptoken=guid'0c2e'\"}}";

    public ExpenseRepositoryTests()
    {
        _dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
    }

    /// <summary>
    /// Unescaped so quotes and dollar signs compare as plain text.
    /// </summary>
    private string Query(int index) => Uri.UnescapeDataString(_client.Sent[index].Uri.ToString());

    [Fact]
    public async Task ExpenseListAsksRequestsOfTheClaimTypeLastChangedFirstAndPagesOnWithTheServersToken()
    {
        _client.Reply = _ => FirstPage;
        // Claim type 7 ends up in the RequestType filter.
        var repository = new ExpenseRepository(_dataSource, FakeApplicationInfo.Create("7"));

        var items = await repository.GetExpenses();
        // Sends the skiptoken from the first reply's __next.
        await repository.GetNextExpenses();

        var first = Query(0);
        Assert.Contains("/services/calvetro.entity.rest.svc/RequestSearchList", first);
        Assert.Contains("RequestType eq 7", first);
        Assert.Contains("$orderby=ModifiedDate desc", first);
        Assert.Contains("$top=20", first);
        // The first request carries no skiptoken.
        Assert.DoesNotContain("skiptoken", first);
        Assert.Contains("$skiptoken=guid'0c2e'", Query(1));

        var item = Assert.Single(items);
        // ID, Description and Status map onto RequestId, Description and StatusId.
        Assert.Equal(Guid.Parse("0c2e4a56-1f3b-4d7e-9a8b-3c4d5e6f7a01"), item.RequestId);
        Assert.Equal("Train to Utrecht", item.Description);
        Assert.Equal(2, item.StatusId);
    }

    [Fact]
    public async Task WithoutAConfiguredClaimTypeTheEndpointIsEmptySoOnlyTheServerRootIsAskedAndNoClaimsCome()
    {
        // The repository does not stop early: an empty endpoint still goes out, to the server root.
        var repository = new ExpenseRepository(_dataSource, FakeApplicationInfo.Create(""));

        Assert.Empty(await repository.GetExpenses());
        Assert.Empty(await repository.GetNextExpenses());
        // Whatever was sent went to the server root with no path, so no request-search query was
        // built.
        Assert.All(_client.Sent, sent => Assert.Equal("http://127.0.0.1:5080/", sent.Uri.ToString()));
        Assert.DoesNotContain(_client.Sent, sent => sent.Uri.ToString().Contains("RequestSearchList"));
    }

    [Fact]
    public void AClaimTypeThatIsNoNumberFailsAtConstruction()
    {
        // The claim type is parsed when the repository is built, so a non-number throws
        // FormatException before any request.
        Assert.Throws<FormatException>(() => new ExpenseRepository(_dataSource, FakeApplicationInfo.Create("seven")));
    }
}
