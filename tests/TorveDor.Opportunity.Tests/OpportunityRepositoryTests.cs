/*
 * Drives OpportunityRepository through a real SynergyDataSource whose connection sends every
 * request to a FakeRestClient. The client records each request and answers with the TwoRows reply
 * unless a test swaps Reply. Each test calls one repository method, reads back the sent URI or
 * body, and checks both the OData filter the repository built and how reply rows became list
 * items. The repository reads _info on every call, so changing ServerInfo between two calls
 * changes what the second query asks for.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Opportunity.Helpers;
using TorveDor.Opportunity.Repositories;
using Xunit;

namespace TorveDor.Opportunity.Tests;

public class OpportunityRepositoryTests
{
    /// <summary>
    /// Gives the abstract members empty or null values so the object can carry the ServerInfo and
    /// UserInfo the queries depend on. ResourceId becomes the OwnerID filter, and ServerVersion
    /// decides whether IncludeEmptyDates is sent. OpportunityScreensTests and ServerDataTests reuse
    /// it.
    /// </summary>
    internal class TestApplicationInfo : CyveTix.Synergy.Models.ApplicationInfo
    {
        public override double MinimumVersion => 0;
        public override Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve => new Dictionary<string, Dictionary<string, Type>>();
        public override string AppIdentifier => "TorveDor.Opportunity.Tests";
        public override string AppDisplayName => "Test";
        public override string AndroidAnalyticsProperty => null;
        public override string iOSAnalyticsProperty => null;
        public override string UWPAnalyticsProperty => null;
        public override string ApplicationGlyph => null;
        public override List<IMenuItem> Menu { get; protected set; } = new List<IMenuItem>();
    }

    /// <summary>
    /// The first row is a plain deal owned by resource 42, the test user. The second has a null
    /// OpportunityID, a RequestID, a null Amount and owner 9, so it should come back as a forecast
    /// that is not the user's, with Amount 0. OpportunityScreensTests replies with this same text.
    /// </summary>
    internal const string TwoRows = "{\"d\":{\"results\":[" +
        "{\"OpportunityID\":7,\"Description\":\"Fleet renewal\",\"AccountName\":\"Groot BV\",\"Amount\":1250.5,\"CurrencyCode\":\"EUR\",\"PlannedEndDate\":\"/Date(1781049600000)/\",\"DealStatus\":\"U\",\"OwnerID\":42}," +
        "{\"OpportunityID\":null,\"Description\":\"Forecast Q3\",\"RequestID\":\"00000000-0000-0000-0003-000000000001\",\"Amount\":null,\"OwnerID\":9}]}}";

    private readonly FakeRestClient _client = new FakeRestClient();
    /// <summary>
    /// ServerVersion 268 is new enough for the history query to add IncludeEmptyDates. ResourceId
    /// 42 matches OwnerID in the first row of TwoRows.
    /// </summary>
    private readonly TestApplicationInfo _info = new TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 }, UserInfo = new UserInfo { ResourceId = 42 } };
    private readonly OpportunityRepository _repository;

    public OpportunityRepositoryTests()
    {
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        // Reply is set before any call, so every request made through the repository gets TwoRows
        // back.
        _client.Reply = _ => TwoRows;
        _repository = new OpportunityRepository(dataSource, _info);
    }

    /// <summary>
    /// Unescapes the URI so assertions can match readable text such as "OwnerID eq 42" instead of
    /// its percent-encoded form.
    /// </summary>
    private string Query(int index = 0) => Uri.UnescapeDataString(_client.Sent[index].Uri.ToString());

    [Fact]
    public async Task TheListAsksForAPageOfMyOpenDealsAndTurnsRequestRowsIntoForecasts()
    {
        var list = await _repository.GetOpportunityList("PlannedEndDate");

        var query = Query();
        Assert.Contains("/services/calvetro.entity.rest.svc/OpportunityList", query);
        Assert.Contains("OwnerID eq 42", query);
        Assert.Contains("DealStatus eq 'U'", query);
        // The column passed in as the sort field also bounds the date filter, and the query then
        // sorts on it descending.
        Assert.Contains("PlannedEndDate gt", query);
        Assert.Contains("$top=20", query);
        Assert.Contains("$orderby=PlannedEndDate desc", query);
        Assert.Equal(2, list.Count);
        Assert.True(list[0].IsOpportunity);
        Assert.True(list[0].IsMine);
        Assert.Equal(1250.5, list[0].Amount);
        // Null OpportunityID makes the row a request-based forecast. OwnerID 9 differs from
        // ResourceId 42, so IsMine is false. The null Amount is read as 0.
        Assert.False(list[1].IsOpportunity);
        Assert.False(list[1].IsMine);
        Assert.Equal(new Guid("00000000-0000-0000-0003-000000000001"), list[1].RequestId);
        Assert.Equal(0, list[1].Amount);
    }

    [Fact]
    public async Task TheHistoryLooksBeforeLastMonthAndAsksForEmptyDatesOnlyFromNewerServers()
    {
        await _repository.GetOpportunityHistory("FollowUpDate");
        // Replaces ServerInfo between the two calls. The first query, made at version 268,
        // includes IncludeEmptyDates; the second, at 253.1, leaves it out.
        _info.ServerInfo = new ServerInfo { ServerVersion = 253.1 };
        await _repository.GetOpportunityHistory("FollowUpDate");

        Assert.Contains("FollowUpDate lt", Query(0));
        Assert.Contains("IncludeEmptyDates eq true", Query(0));
        Assert.DoesNotContain("IncludeEmptyDates", Query(1));
    }

    [Fact]
    public async Task LostDealsAreThoseNeitherWonNorOpen()
    {
        IOpportunityRepository repository = _repository;
        var accountId = Guid.NewGuid();

        // Lost has no status code of its own here, so it is sent as two exclusions: not W and not
        // U. Won is a single equality.
        await repository.GetOpportunityListForAccount(accountId, OpportunityStatus.Lost);
        await repository.GetOpportunityListForPerson(42, OpportunityStatus.Won);

        Assert.Contains("AccountID eq guid'" + accountId + "'", Query(0));
        Assert.Contains("DealStatus ne 'W'", Query(0));
        Assert.Contains("DealStatus ne 'U'", Query(0));
        Assert.Contains("OwnerID eq 42", Query(1));
        Assert.Contains("DealStatus eq 'W'", Query(1));
        Assert.DoesNotContain("ne 'U'", Query(1));
    }

    [Fact]
    public async Task SavingMergesTheDealWithQuotesEscapedAndAPointAsDecimalSeparator()
    {
        // An empty reply is enough, because the test only inspects what was sent.
        _client.Reply = _ => "";
        var culture = CultureInfo.CurrentCulture;
        // nl-NL writes 1250.5 as "1250,5". The assertion on "1250.5" shows the body is built with
        // a point whatever the culture. The finally block restores the culture so later tests are
        // not affected.
        CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
        try
        {
            // Worked example of the body: the apostrophe in O'Neill is sent as \' and so is the
            // one in Rival's. Null Remarks becomes ''. The empty LostReason is left out entirely.
            // PlannedEndDate, never set, is sent as null. FollowUpDate is sent as '2026-12-31'.
            await _repository.UpdateOpportunity(new Models.Opportunity
            {
                Id = 7, Description = "O'Neill fleet", Remarks = null, PlannedAmountFC = 1250.5f, Currency = "EUR",
                FollowUpDate = new DateTime(2026, 12, 31), LostReason = "", DealStatus = "L", LostToName = "Rival's"
            });
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        var sent = _client.Sent.Single();
        Assert.Contains("Opportunity(7)", sent.Uri.ToString());
        // The update goes to Opportunity(7) and is marked as a MERGE through a header value, so
        // only the listed fields change.
        Assert.Contains("MERGE", sent.Headers.Values);
        Assert.Contains("'Description': 'O\\'Neill fleet'", sent.Body);
        Assert.Contains("'Remarks':''", sent.Body);
        Assert.Contains("'PlannedAmountFC': 1250.5,", sent.Body);
        Assert.Contains("'PlannedEndDate': null", sent.Body);
        Assert.Contains("'FollowUpDate': '2026-12-31'", sent.Body);
        Assert.Contains("'DealStatus': 'L'", sent.Body);
        Assert.Contains("'LostToName': 'Rival\\'s'", sent.Body);
        Assert.DoesNotContain("LostReason'", sent.Body);
    }
}
