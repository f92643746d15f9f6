/*
 * Checks the static conversions RequestRepository applies to the flow service's data models: a
 * full request with its properties, stages and actions; request list rows; and the per-type
 * summary. Field and Leave build that data by hand. Leave takes the name of the current stage and
 * an optional actor who rejected the Approve stage, so each test can choose the state of the flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveTix.DataSources.DataModels;
using CyveTix.Synergy.DataModels;
using TorveDor.Request.DataModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xunit;

namespace TorveDor.Request.Tests;

public class RequestConversionTests
{
    private static RequestPropertyData Field(string name, string dataType, object value, bool mandatory = false) =>
        new RequestPropertyData { Name = name, Caption = name, DataType = dataType, Value = value, IsMandatory = mandatory };

    private static RequestData Leave(string current, ActorData rejectedBy = null) => new RequestData
    {
        RequestHeader = new RequestHeaderData { RequestID = new Guid("00000000-0000-0000-0008-000000000001"), RequestNumber = 2026100, RequestType = 1, RequestTypeDescription = "Leave", StatusID = 0, Status = "Open" },
        Request = new ResultsList<RequestPropertyData>
        {
            results = new List<RequestPropertyData>
            {
                Field("Description", "String", "Christmas holiday", true),
                Field("Remarks", "String", "Back on the 4th"),
                Field("StartDate", "DateTime", "2026-12-28T09:00:00", true),
                Field("DurationInHour", "Double", "32.5"),
                Field("PersonID", "Int32", "1002"),
                Field("AccountID", "Guid", ""),
                new RequestPropertyData { Name = "Kind", DataType = "String", Value = "A", SelectionValues = "A,Annual;B , Bonus day, 17" },
                new RequestPropertyData { Name = "Project", DataType = "String", Value = "P1", IsBrowseable = true, LeadingFields = "AccountID", DisplayValue = "P1", DisplayDescription = "Website" },
                Field("Unknown", "Blob", "x")
            }
        },
        Actions = new ResultsList<ActionData> { results = new List<ActionData> { new ActionData { Name = "Approve", Caption = "Approve" }, new ActionData { Name = "Reject", Caption = "Reject" } } },
        Flow = new FlowData
        {
            Current = current,
            Stages = new ResultsList<StageData>
            {
                results = new List<StageData>
                {
                    new StageData { Name = "Request", PersonActors = new ResultsList<ActorData> { results = new List<ActorData> { new ActorData { PersonID = 1002, Caption = "Maria Bakker" } } } },
                    new StageData { Name = "Approve", RejectedBy = rejectedBy }
                }
            }
        }
    };

    [Fact]
    public void ARequestFromTheFlowServiceSplitsItsOwnFieldsFromItsPropertiesAndFollowsItsStages()
    {
        var request = RequestRepository.ConvertToRequestFromData(Leave("Approve"));

        Assert.Equal("Christmas holiday", request.Description.Value);
        Assert.Equal("Back on the 4th", request.RequestRemarks.Value);
        // The numeric RequestNumber comes back as text.
        Assert.Equal("2026100", request.RequestNumber);
        var start = Assert.IsType<RequestProperty<DateTime?>>(request.RequestProperties.Single(p => p.Name == "StartDate"));
        Assert.Equal(new DateTime(2026, 12, 28, 9, 0, 0), start.Value);
        Assert.Equal(32.5, ((RequestProperty<double?>)request.RequestProperties.Single(p => p.Name == "DurationInHour")).Value);
        Assert.Equal(1002, ((RequestProperty<int?>)request.RequestProperties.Single(p => p.Name == "PersonID")).Value);
        // An empty Guid value converts to null instead of failing.
        Assert.Null(((RequestProperty<Guid?>)request.RequestProperties.Single(p => p.Name == "AccountID")).Value);
        Assert.DoesNotContain(request.RequestProperties, p => p.Name == "Unknown");

        var kind = request.RequestProperties.Single(p => p.Name == "Kind");
        Assert.Equal(new[] { "A", "B" }, kind.SelectionValues.Select(v => v.Value));
        Assert.Equal("Bonus day", kind.SelectionValues[1].Description);
        Assert.Equal("17", kind.SelectionValues[1].TermId);

        var project = request.RequestProperties.Single(p => p.Name == "Project");
        // Assert.Same proves the parent is the very AccountID property held in the list.
        Assert.Same(request.RequestProperties.Single(p => p.Name == "AccountID"), project.DependencyParents.Single());

        Assert.Equal("Approve", request.CurrentStage.Name);
        Assert.False(request.IsCompleted);
        Assert.False(request.IsRejected);
        Assert.Equal(new[] { "Approve", "Reject" }, request.Actions.Select(a => a.Name));
    }

    [Fact]
    public void AFlowPastItsLastStageIsCompletedAndARejectedStageRejectsTheRequest()
    {
        // A current stage that is none of the listed stages means the flow has run past its last
        // stage, so the request is completed.
        Assert.True(RequestRepository.ConvertToRequestFromData(Leave("Realized")).IsCompleted);

        // With a rejecting actor on the Approve stage, the same position counts as rejected and
        // not as completed.
        var rejected = RequestRepository.ConvertToRequestFromData(Leave("Realized", new ActorData { PersonID = 1001, Caption = "Jan de Vries" }));
        Assert.True(rejected.IsRejected);
        Assert.False(rejected.IsCompleted);
        Assert.Equal("Jan de Vries", rejected.Stages[1].RejectedBy.Caption);
    }

    [Fact]
    public void ListItemsTakeTheirStateFromThePendingActionAndAreReadOnlyWhenUnreadCounts()
    {
        // The first row has pending action 3; the second has only a status with a blank
        // description and a status type description.
        var data = new List<RequestListItemData>
        {
            new RequestListItemData { ID = Guid.NewGuid(), Description = "Flu", Action = 3, ActionDescription = "Approve", Status = 0, StatusDescription = "Open", IsRead = false, ModifiedDate = new DateTime(2026, 12, 1), EndDate = new DateTime(2026, 12, 5) },
            new RequestListItemData { ID = Guid.NewGuid(), Description = "Train", Status = 1, StatusDescription = "", StatusTypeDescription = "Approved", IsRead = false }
        };

        // The inbox conversion, with careAboutUnread, keeps IsRead false and sorts by EndDate. The
        // plain conversion marks every row as read and sorts by ModifiedDate.
        var inbox = RequestRepository.ConvertToRequestListFromData(data, CyveTix.Helpers.SortingOption.EndDate, 2, careAboutUnread: true);
        var plain = RequestRepository.ConvertToRequestListFromData(data, CyveTix.Helpers.SortingOption.ModifiedDate);

        // The pending action replaces the status: StatusId becomes 3 and Status becomes the
        // action's description.
        Assert.Equal(3, inbox[0].StatusId);
        Assert.Equal("Approve", inbox[0].Status);
        // A blank status description falls back to the status type description.
        Assert.Equal("Approved", inbox[1].Status);
        Assert.False(inbox[0].IsRead);
        Assert.Equal(new DateTime(2026, 12, 5), inbox[0].SortDate);
        Assert.True(plain[0].IsRead);
        Assert.Equal(new DateTime(2026, 12, 1), plain[0].SortDate);
    }

    [Fact]
    public void TheSummaryCountsRequestsPerTypeUnderTheirMainType()
    {
        // Types 1, 1, 3 and 9 give two requests of type 1, one of type 3 and one of type 9.
        var requests = new[] { 1, 1, 3, 9 }.Select(t => new RequestListItemData { RequestType = t, RequestTypeDescription = "Type " + t }).ToList();
        var types = new List<RequestTypeListItemData>
        {
            new RequestTypeListItemData { RequestType = 1, RequestMainTypeDescription = "HRM" },
            new RequestTypeListItemData { RequestType = 3, RequestMainTypeDescription = "HRM" }
        };

        // Type 9 has no entry in the type list, so it falls under a category with an empty
        // description, which comes before HRM.
        var summary = RequestRepository.SummarizeByType(requests, types);

        Assert.Equal(new[] { "", "HRM" }, summary.Select(c => c.CategoryDescription));
        var hrm = summary[1].RequestTypes;
        // Within HRM, type 1 counts 2 and type 3 counts 1.
        Assert.Equal(new[] { 2, 1 }, hrm.Select(t => t.CountPerType));
        Assert.Equal(9, summary[0].RequestTypes.Single().ID);
    }
}
