/*
 * Pins the query strings EndpointBuilder writes. The first test sets every option and shows how
 * each filter type writes its value and in which order the query options appear. The second shows
 * bracket filters, the join word being dropped on the first condition and after an opening
 * bracket, null filters being skipped, and a builder without options giving the bare path.
 */
using System;
using System.Collections.Generic;
using CyveTix.Helpers;
using Xunit;

namespace CyveTix.Tests;

public class EndpointBuilderTests
{
    [Fact]
    public void ListQueryCarriesEveryOptionWithValuesWrittenByType()
    {
        var accountId = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
        var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityList")
        {
            Top = 20,
            Filters = new List<IFilter>
            {
                new IntegerFilter("OwnerID", 42),
                new StringFilter("and", "DealStatus", "U"),
                new DateFilter("and", "gt", "CloseDate", new DateTime(2024, 4, 1)),
                new GuidFilter("and", "AccountID", accountId),
                new IntegerFilter("and", "ne", "Status", 100),
                new BoolFilter("and", "IncludeEmptyDates", true)
            },
            OrderBy = "CloseDate desc",
            Select = { "ID", "Description" },
            SkipToken = "42L"
        };

        // The options come out as filter, orderby, top, select, skiptoken, even though Top is set
        // first in the initializer.
        Assert.Equal("/services/calvetro.entity.rest.svc/OpportunityList?$filter=OwnerID eq 42 and DealStatus eq 'U'"
            + " and CloseDate gt datetime'2024-04-01T00:00:00' and AccountID eq guid'0f8fad5b-d9cb-469f-a165-70867728950e'"
            + " and Status ne 100 and IncludeEmptyDates eq true&$orderby=CloseDate desc&$top=20&$select=ID,Description&$skiptoken=42L",
            builder.Build());
    }

    [Fact]
    public void FiltersGroupAndJoinOnlyBetweenConditions()
    {
        var team = new EndpointBuilder("/services/calvetro.entity.rest.svc/Employee")
        {
            Filters =
            {
                new IntegerFilter("Manager", 7),
                new OpenBracketFilter("and"),
                new StringFilter("employee_Type", "E"),
                new StringFilter("or", "employee_Type", "C"),
                new CloseBracketFilter(),
                new BoolFilter("and", "substringof('Jan', FullName)", true)
            }
        };
        // The document list passes no entity filter when it shows all documents.
        var documents = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
        {
            Filters = { null, new IntegerFilter("and", "Type", 5) }
        };

        Assert.Equal("/services/calvetro.entity.rest.svc/Employee?$filter=Manager eq 7 and ( employee_Type eq 'E' or employee_Type eq 'C' )"
            + " and substringof('Jan', FullName) eq true", team.Build());
        Assert.Equal("/services/calvetro.entity.rest.svc/Document?$filter=Type eq 5", documents.Build());
        Assert.Equal("/services/calvetro.entity.rest.svc/ContactPerson", new EndpointBuilder("/services/calvetro.entity.rest.svc/ContactPerson").Build());
    }
}
