/*
 * Tests that pressing Add on the sick-leave list loads a new sick request through the absence
 * loader and navigates to the new sick-leave screen in edit mode. A DispatchProxy records
 * navigation calls, and an empty sick-leave repository keeps the list itself inert. Xamarin.Forms
 * and the application resources must be set up before the list view model is built. The loader is
 * registered in the container under the "SickLeave" key, where the list looks for it when Add
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Helpers;
using DryIoc;
using TorveDor.Absence.Helpers;
using TorveDor.Absence.Models;
using TorveDor.Absence.Repositories;
using TorveDor.Absence.ViewModels;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Absence.Tests;

/// <summary>
/// Records where the screens ask to go.
/// </summary>
public class RecordingNavigation : DispatchProxy
{
    public List<(Type Target, object Parameter)> Visited { get; } = new List<(Type, object)>();

    /// <summary>
    /// Only NavigateTo calls whose first argument is a Type are recorded, paired with the second
    /// argument. Task-returning methods get a completed task so awaiting callers go on, and every
    /// other method returns null.
    /// </summary>
    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        if (targetMethod.Name == "NavigateTo" && args.Length > 0 && args[0] is Type target)
            Visited.Add((target, args[1]));
        return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
    }
}

/// <summary>
/// An empty sick-leave list so that attaching the list view model needs no data.
/// </summary>
public class NoSickLeave : ISickLeaveRepository
{
    public Task<List<AbsenceItem>> GetSickLeaveList() => Task.FromResult(new List<AbsenceItem>());

    public Task<List<AbsenceItem>> GetNextSickLeaveList() => Task.FromResult(new List<AbsenceItem>());

    public void Cancel() { }
}

/// <summary>
/// Reporting sick from the sick-leave list opens a new sick-leave request in the entry screen.
/// </summary>
[Collection("Absence")]
public class ReportSickTests
{
    [Fact]
    public void TheAddButtonLoadsANewRequestOfTheSickTypeAndOpensItForEditing()
    {
        Forms.Init(new Android.App.Activity(), null);
        // The view models read these resource keys while they are built, so each key must be
        // present beforehand.
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 } }
        };
        var info = FakeApplicationInfo.Create("12", "13");
        var request = new Request.Models.Request { RequestType = 13, IsNew = true, RequestId = Guid.NewGuid() };
        IoC.Container = new Container();
        // The loader answers with the prepared request, so the navigation parameter can be checked
        // against its RequestId.
        IoC.Container.RegisterInstance<IEntityLoader<Guid>>(new AbsenceRequestLoader(OneRequest.Answering(request), info), serviceKey: "SickLeave");
        var navigation = DispatchProxy.Create<INavigationService, RecordingNavigation>();
        var list = new SickLeaveListViewModel(new NoSickLeave(), navigation, info);
        // The list is attached before its command is executed, as the screen would be.
        list.Attach(null);

        list.AddCommand.Execute(null);

        // Exactly one navigation must happen. Its parameter carries the new request's id, it opens
        // in Edit mode, and the Add button's busy flag is cleared once the command is done.
        var (target, parameter) = Assert.Single(((RecordingNavigation)(object)navigation).Visited);
        Assert.Equal(typeof(INewSickLeaveViewModel), target);
        var opened = Assert.IsType<RequestNavigationParameter>(parameter);
        Assert.Equal(request.RequestId, opened.RequestId);
        Assert.Equal(CardMode.Edit, opened.Mode);
        Assert.False(list.AddButton.IsDoingAction);
    }
}
