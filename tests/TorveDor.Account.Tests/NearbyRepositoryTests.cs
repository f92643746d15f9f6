/*
 * Tests the nearby repository and the mappable nearby cell. Covered are the location query,
 * ordering and numbering of results, saving a pinned location, and deciding whether an address can
 * be located at all. Replies are scripted on a fake client. The request checks read the unescaped
 * URL or raw body, and the pin-point checks look at the NearbyAccount flags. The cell tests are in
 * the "Forms" collection because they initialise Xamarin.Forms.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Tests;
using TorveDor.Account.Helpers;
using TorveDor.Account.Models;
using TorveDor.Account.Repositories;
using Xunit;

namespace TorveDor.Account.Tests;

public class NearbyRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly NearbyRepository _repository;

    public NearbyRepositoryTests()
    {
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        _repository = new NearbyRepository(dataSource);
    }

    [Fact]
    public async Task NearbyAccountsAreAskedAroundTheRoundedPositionAndNumberedNearestFirst()
    {
        _client.Reply = _ => "{\"d\":{\"results\":[" +
            "{\"AccountID\":\"a2\",\"FullName\":\"Far BV\",\"City\":\"Utrecht\",\"Distance\":12.5,\"Latitude\":\"52.09\",\"Longitude\":\"5.12\",\"Address1\":\"Dom 1\",\"AddressID\":\"x2\"}," +
            "{\"AccountID\":\"a1\",\"FullName\":\"Near BV\",\"City\":\"Delft\",\"Distance\":1.25,\"Latitude\":\"52.01\",\"Longitude\":\"4.36\",\"Address1\":\"Markt 2\",\"AddressID\":\"x1\",\"PostCode\":\"2611\"}]}}";

        // The first argument is the longitude and the second the latitude. Both are rounded to six
        // decimals in the filter: 4.8951234567 becomes 4.895123 and 52.3702157 becomes 52.370216.
        var accounts = await _repository.GetNearbyAccounts(4.8951234567, 52.3702157, 25);

        var sent = Assert.Single(_client.Sent);
        var query = Uri.UnescapeDataString(sent.Uri.ToString());
        Assert.Contains("/services/calvetro.entity.rest.svc/AccountLocation", query);
        Assert.Contains("Lat eq 52.370216 and Lng eq 4.895123 and Radius eq 25", query);
        // The reply lists the 12.5 distance first, but results are sorted by ascending distance
        // and numbered from 1, so the 1.25 account comes first with Index 1.
        Assert.Equal(new[] { "Near BV", "Far BV" }, accounts.Select(a => a.FullName));
        Assert.Equal(new[] { 1, 2 }, accounts.Select(a => a.Index));
        // Address is read from the reply's Address1 field.
        Assert.Equal("Markt 2", accounts[0].Address);
        Assert.Equal("2611", accounts[0].PostCode);
        Assert.Equal("x1", accounts[0].AddressID);
    }

    [Fact]
    public async Task AnEmptyReplyGivesNoAccounts()
    {
        _client.Reply = _ => "{\"d\":{\"results\":[]}}";

        // The "all" variant uses the AllAccountLocation endpoint. An empty results array gives an
        // empty list, not null.
        Assert.Empty(await _repository.GetAllNearbyAccounts(4.9, 52.4, 10));
        Assert.Contains("AllAccountLocation", Assert.Single(_client.Sent).Uri.ToString());
    }

    [Fact]
    public async Task SavingALocationSendsTheAddressAndItsCoordinatesAndMarksAServerErrorAsFailed()
    {
        // An ErrorMessage in the reply means the server refused the location.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ErrorMessage\":\"Address not found\"}]}}";
        var account = new NearbyAccount { AddressID = "x1", Latitude = "52.01", Longitude = "4.36" };

        await _repository.UpdateAddressLocation(account);

        var sent = Assert.Single(_client.Sent);
        Assert.EndsWith("/services/calvetro.action.rest.svc/UpdateAddressLocation_Process", sent.Uri.ToString());
        // The escaped quotes show the address payload is sent as a JSON string inside the body.
        // Latitude and longitude are written there as numbers, not strings.
        Assert.Contains("\\\"AddressID\\\":\\\"x1\\\",\\\"Latitude\\\":52.01,\\\"Longitude\\\":4.36", sent.Body);
        // The server error leaves the account marked as failed to pin-point.
        Assert.True(account.PinPointingFailed);
    }

    [Fact]
    public async Task AnAccountWithoutAStreetCannotBeLocated()
    {
        // A street of "-" counts as empty, so no location is looked up.
        var account = new NearbyAccount { Address = "-", City = "Delft" };

        await _repository.PinPointNearbyAccount(account);

        Assert.True(account.PinPointingFailed);
        Assert.False(account.CanPinPoint());
        // The account still needs a location because it has no coordinates, even though it cannot
        // be located.
        Assert.True(account.NeedsPinPoint());
    }

    [Fact]
    public void TheMappableAddressJoinsTheFilledPartsAndSkipsDashes()
    {
        var account = new NearbyAccount { Address = "Markt 2", PostCode = "-", City = "Delft", Country = " " };

        // Parts are joined with '+'. The "-" post code and the blank country are skipped, giving
        // "Markt 2+Delft".
        Assert.Equal("Markt 2+Delft", account.TryMappableAddress());
        // With no street the mappable address is empty, even when a city is present.
        Assert.Equal("", new NearbyAccount { City = "Delft" }.TryMappableAddress());
    }
}

[Collection("Forms")]
public class MappableNearbyCellModelTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly NearbyRepository _repository;

    public MappableNearbyCellModelTests()
    {
        Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        _repository = new NearbyRepository(dataSource);
    }

    [Fact]
    public async Task AnAddressTheGeocoderCannotFindIsMarkedFailedAndNothingIsSaved()
    {
        // A cell for an account with an address but no coordinates shows its pin-point action.
        var cell = new TorveDor.Account.Cells.CellModels.MappableNearbyCellModel(new NearbyAccount { FullName = "Near BV", Address = "Nowhere 1", City = "Delft" }, _repository, "PinPoint");
        Assert.True(cell.ActionVisible);

        // When no location is found, the account is marked failed, the action is hidden, the busy
        // flag is cleared and no save request is sent.
        await cell.PinPoint();

        Assert.True(cell.NearbyAccount.PinPointingFailed);
        Assert.False(cell.ActionVisible);
        Assert.False(cell.IsBusy);
        Assert.Empty(_client.Sent);
    }

    [Fact]
    public async Task ALocatedAccountIsNotLocatedAgain()
    {
        // The account already has coordinates, so PinPoint neither looks it up nor saves anything,
        // and the action stays hidden.
        var cell = new TorveDor.Account.Cells.CellModels.MappableNearbyCellModel(new NearbyAccount { Address = "Markt 2", Latitude = "52.01", Longitude = "4.36" }, _repository, "PinPoint");

        await cell.PinPoint();

        Assert.False(cell.ActionVisible);
        Assert.False(cell.NearbyAccount.PinPointingFailed);
        Assert.Empty(_client.Sent);
    }
}
