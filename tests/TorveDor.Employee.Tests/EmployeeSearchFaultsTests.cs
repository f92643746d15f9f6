using System;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Tests;
using TorveDor.Employee.Repositories;
using Xunit;

namespace TorveDor.Employee.Tests;

/// <summary>The employee search's filter, through the real data source.</summary>
public class EmployeeSearchFaultsTests
{
    /// <summary>The resource types stand in brackets, so the name and status hold for each (an unbracketed "or" let every employee through).</summary>
    [Fact]
    public async Task Search_BracketsTheResourceTypes()
    {
        var client = new FakeRestClient { Reply = _ => "{\"d\":{\"results\":[]}}" };
        var connection = new FakeConnection("http://127.0.0.1:5080", client);
        var repository = new EmployeeRepository(null, new SynergyDataSource(connection, new TranslationEngine(), new FakeReachability(), null), null, connection);

        await repository.SearchEmployees("smit");

        Assert.Contains("Status eq 'A' and ( ResourceType eq 'E' or ResourceType eq 'C' or ResourceType eq 'T' or ResourceType eq 'S' ) and substringof('smit', FullName) eq true",
            Uri.UnescapeDataString(client.Sent[0].Uri.ToString()));
    }
}
