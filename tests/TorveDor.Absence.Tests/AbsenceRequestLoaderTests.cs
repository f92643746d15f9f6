/*
 * Tests how the absence request loader picks the screen a time-off or sick-leave request opens in.
 * Each test builds the loader from a proxy repository that returns one prepared request, plus
 * application info carrying the vacation and sick request types. The loader's result is a
 * view-model interface type. Every test starts a fresh DryIoc container in the constructor, so
 * registrations never carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Exceptions;
using DryIoc;
using TorveDor.Absence.Helpers;
using TorveDor.Absence.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xunit;

namespace TorveDor.Absence.Tests;

/// <summary>
/// A request store that answers every new or fetched request with the one it is given.
/// </summary>
public class OneRequest : DispatchProxy
{
    public Request.Models.Request Request { get; set; }

    /// <summary>
    /// DispatchProxy.Create returns an object that both implements IRequestRepository and derives
    /// from OneRequest. That is why the cast through object can reach the Request property.
    /// </summary>
    public static IRequestRepository Answering(Request.Models.Request request)
    {
        var repository = DispatchProxy.Create<IRequestRepository, OneRequest>();
        ((OneRequest)(object)repository).Request = request;
        return repository;
    }

    /// <summary>
    /// Every repository method returns the same completed task, whatever its name or arguments.
    /// Fetching by id and creating a new request therefore both yield the prepared request.
    /// </summary>
    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        return Task.FromResult(Request);
    }
}

/// <summary>
/// Which screen a time-off or sick-leave request opens in.
/// </summary>
[Collection("Absence")]
public class AbsenceRequestLoaderTests
{
    public AbsenceRequestLoaderTests()
    {
        IoC.Container = new Container();
        // The existing-vacation test expects the card view-model type held in this entity's card
        // configuration. The loader finds the entity under the "TimeOff" key.
        IoC.Container.RegisterInstance<ICalvetroEntity>(new TimeOffEntity { CardConfiguration = new CardConfiguration<ITimeOffCardViewModel, object, object>() }, serviceKey: "TimeOff");
    }

    /// <summary>
    /// The defaults "12" and "13" match the RequestType values that the request builders below use,
    /// so those requests count as vacation and sick leave.
    /// </summary>
    private static AbsenceRequestLoader Loader(Request.Models.Request request, string vacationType = "12", string sickType = "13")
    {
        return new AbsenceRequestLoader(OneRequest.Answering(request), FakeApplicationInfo.Create(vacationType, sickType));
    }

    /// <summary>
    /// Each named date property starts with a null value. The names alone decide which date fields
    /// the loaded request has.
    /// </summary>
    private static Request.Models.Request Vacation(bool isNew, params string[] dates)
    {
        var request = new Request.Models.Request { RequestType = 12, IsNew = isNew, RequestId = Guid.NewGuid() };
        foreach (var name in dates)
            request.RequestProperties.Add(new RequestProperty<DateTime?> { Name = name });
        return request;
    }

    /// <summary>
    /// A new card is chosen from a property list, not from the repository request. This list
    /// carries only the RequestType that the loader compares with the configured types.
    /// </summary>
    private static List<object> OfType(int type) => new List<object> { new RequestProperty<int?> { Name = "RequestType", Value = type } };

    [Fact]
    public async Task NewAbsencesOpenTheirEntryScreensAndAnExistingVacationItsCard()
    {
        var newVacation = await Loader(Vacation(true, "StartDate", "EndDate")).LoadNewEntityCard(OfType(12));
        var newSickLeave = await Loader(new Request.Models.Request { RequestType = 13, IsNew = true }).LoadNewEntityCard(OfType(13));
        // The property names here are lower case, but the card still opens, so the date check
        // accepts them.
        var vacation = await Loader(Vacation(false, "startdate", "enddate")).LoadEntityCard(Guid.NewGuid());

        Assert.Equal(typeof(INewTimeOffViewModel), newVacation.Item1);
        Assert.Equal(typeof(INewSickLeaveViewModel), newSickLeave.Item1);
        Assert.Equal(typeof(ITimeOffCardViewModel), vacation);
    }

    [Fact]
    public async Task AVacationWithoutItsDatesIsRefusedNamingEachMissingField()
    {
        // With only EndDate present, validation fails. The message names the missing start date
        // and leaves out the end date that exists.
        var error = await Assert.ThrowsAsync<CalvetroValidationException>(() => Loader(Vacation(false, "EndDate")).LoadEntityCard(Guid.NewGuid()));

        Assert.Contains("Start date", error.Message);
        Assert.DoesNotContain("End date", error.Message);
    }

    [Fact]
    public async Task WithTheAbsenceTypesUnsetARequestOpensAsAnyOther()
    {
        // An empty vacation type and a null sick type both count as unset, so type 12 falls
        // through to the generic request edit screen.
        var type = await Loader(Vacation(true), "", null).LoadNewEntityCard(OfType(12));

        Assert.Equal(typeof(TorveDor.Request.ViewModels.IRequestCardEditViewModel), type.Item1);
    }
}
