/*
 * Checks how the hour-entry repository realizes a planned entry, with a fake request repository
 * underneath. PlannedEntry builds a request holding 7.5 planned hours, waiting in a Realize stage
 * that has a Realize action. Repository supplies settings that name the capacity-planning and
 * vacation request types. The fake DoAction records the step taken and the properties sent, then
 * returns the entry with a new status so the repository sees the step succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xunit;
using static TorveDor.Request.Tests.RequestWorkflowTests;

namespace TorveDor.Request.Tests;

public class HourEntryTests
{
    private static Models.Request PlannedEntry(Guid id, int status)
    {
        var request = new Models.Request { RequestId = id, StatusId = status };
        // DurationInHour holds the planned hours that realizing copies into the realized fields.
        request.RequestProperties.Add(new RequestProperty<double?> { Name = "DurationInHour", Value = 7.5 });
        request.Stages.Add(new Stage { Name = "Realize" });
        // CurrentStage points into Stages, so the entry waits in the Realize step.
        request.CurrentStage = request.Stages[0];
        request.Actions.Add(new Models.Action { Name = "Realize" });
        return request;
    }

    private static IHourEntryRepository Repository(IRequestRepository requests)
    {
        var info = Answering.Create<IApplicationInfo>(out var answers);
        var settings = new SynergySettingsCollection
        {
            new SynergySetting { Name = "CapacityPlanningRequestType", Value = "6" },
            new SynergySetting { Name = "VacationRequestType", Value = "1" }
        };
        // Property getters are answered under their get_ names.
        answers.Answers["get_SynergySettings"] = _ => settings;
        answers.Answers["get_ServerInfo"] = _ => new ServerInfo();
        return new HourEntryRepository(null, requests, info);
    }

    [Fact]
    public async Task RealizingAPlannedEntryRealizesThePlannedHoursInTheStepTheEntryWaitsFor()
    {
        var id = Guid.NewGuid();
        var requests = Answering.Create<IRequestRepository>(out var answers);
        List<IRequestProperty> sent = null;
        string step = null;
        // GetRequest returns the entry with status 0, and DoAction hands it back with status 1.
        answers.Answers["GetRequest"] = _ => Task.FromResult(PlannedEntry(id, 0));
        answers.Answers["DoAction"] = args =>
        {
            step = (string)args[1];
            sent = ((IEnumerable<IRequestProperty>)args[3]).ToList();
            return Task.FromResult(PlannedEntry(id, 1));
        };

        var result = await Repository(requests).Realize(id);

        Assert.Equal(RealizeResult.RealizeResultType.RealizeResultTypeSuccess, result.ResultType);
        Assert.Equal("Realize", step);
        // Both the realized duration and the realized quantity receive the planned 7.5 hours.
        Assert.Equal(7.5, ((RequestProperty<double?>)sent.Single(p => p.Name == "DurationInHourRealized")).Value);
        Assert.Equal(7.5, ((RequestProperty<double?>)sent.Single(p => p.Name == "QuantityRealized")).Value);
    }

    [Fact]
    public async Task ADraftIsSubmittedBeforeItIsRealizedWithTheDurationGiven()
    {
        var id = Guid.NewGuid();
        var requests = Answering.Create<IRequestRepository>(out var answers);
        var steps = new List<string>();
        // Status 5 is the draft case. The fake answers the first action with status 0 and every
        // later action with status 1, so the repository must submit first and then realize.
        answers.Answers["GetRequest"] = _ => Task.FromResult(PlannedEntry(id, 5));
        answers.Answers["DoAction"] = args =>
        {
            steps.Add((string)args[1]);
            return Task.FromResult(PlannedEntry(id, steps.Count == 1 ? 0 : 1));
        };

        var result = await Repository(requests).RealizeWithNewDuration(id, 4);

        // Two actions are taken in order, Submit and then Realize, and the whole call succeeds.
        Assert.Equal(new[] { "Submit", "Realize" }, steps);
        Assert.Equal(RealizeResult.RealizeResultType.RealizeResultTypeSuccess, result.ResultType);
    }
}
