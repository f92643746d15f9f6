/*
 * Tests for the work repository's conflict handling. Each test builds its stores through
 * FieldServiceStores.Create and, in most cases, seeds the local database through WithWork. It then
 * calls MoveToConflicts, MoveToList or RemoveFromConflicts on stores.Work and reads both the local
 * and the conflict connections directly. Jobs that share a SignIdentifier are expected to move as
 * one group, together with their DBSignData row. Errors are expected to live only in the conflict
 * store. The class is in the "IoC" collection because its last test replaces the global
 * IoC.Container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Helpers;
using Calvetro.FieldService.Repositories;
using CyveTix.App;
using DryIoc;
using Xunit;

namespace Calvetro.FieldService.Tests;

/// <summary>
/// The conflict rules of the work repository: a job that could not be sent moves, with all that
/// is stored for it, from the local database into FSConflicts.db, and back or away from there.
/// </summary>
[Collection("IoC")]
public class ConflictRulesTests
{
    /// <summary>
    /// Signing is static, so every test in the class shares one signing ID. The job IDs below are
    /// new for each test, because xUnit creates a new class instance for each test.
    /// </summary>
    private static readonly Guid Signing = Guid.NewGuid();
    private readonly Guid _signed = Guid.NewGuid();
    private readonly Guid _partner = Guid.NewGuid();
    private readonly Guid _other = Guid.NewGuid();
    private readonly Guid _line = Guid.NewGuid();

    /// <summary>
    /// Seeds three jobs. _signed and _partner carry the same SignIdentifier and are both listed in
    /// one DBSignData row. _other has no signature. Only _signed gets an hour line, tied to it by
    /// LineReference and JobHeader "H1".
    /// </summary>
    private async Task<FieldServiceStores> WithWork()
    {
        var stores = await FieldServiceStores.Create();
        var db = stores.Local.Connection;
        await db.InsertAsync(new DBTodoItem { JobDetailID = _signed, AccountName = "Harbour Works", StartDate = new DateTime(2026, 12, 14) });
        await db.InsertAsync(new DBMainCard { JobDetailID = _signed, JobHeaderID = "H1", SignIdentifier = Signing });
        await db.InsertAsync(new DBHourLine { Id = _line, JobHeader = "H1", LineReference = _signed, Quantity = 2 });
        await db.InsertAsync(new DBTodoItem { JobDetailID = _partner, AccountName = "Dock Ltd", StartDate = new DateTime(2026, 12, 15) });
        await db.InsertAsync(new DBMainCard { JobDetailID = _partner, JobHeaderID = "H2", SignIdentifier = Signing });
        // JobDetailIDs holds the group's job IDs joined with a comma, in the form
        // "signed,partner".
        await db.InsertAsync(new DBSignData { ID = Signing, JobDetailIDs = $"{_signed},{_partner}" });
        await db.InsertAsync(new DBTodoItem { JobDetailID = _other, AccountName = "Pier 9", StartDate = new DateTime(2026, 12, 16) });
        // No SignIdentifier here, so moving this job must not pull any other job with it.
        await db.InsertAsync(new DBMainCard { JobDetailID = _other, JobHeaderID = "H3" });
        return stores;
    }

    [Fact]
    public async Task AFailedSignedJobMovesWithItsLinesItsSigningPartnerAndTheSignature()
    {
        var stores = await WithWork();

        await stores.Work.MoveToConflicts(_signed, new List<DBError> { new DBError { JobDetailID = _signed, Description = "Quantity too high" } });

        // Moving only _signed is expected to take _partner along as well, leaving just the
        // unsigned job in the to-do list. The conflict list keeps the order in which the jobs were
        // seeded.
        Assert.Equal(new[] { "Pier 9" }, (await stores.Work.GetToDoList()).Data.Select(t => t.AccountName));
        Assert.Equal(new[] { "Harbour Works", "Dock Ltd" }, (await stores.Work.GetConflictList()).Data.Select(t => t.AccountName));
        var conflicts = stores.Conflicts.Connection;
        // The hour line follows its job into the conflict store with its Quantity of 2 intact.
        Assert.Equal(2, (await conflicts.GetAsync<DBHourLine>(_line)).Quantity);
        Assert.NotNull(await conflicts.FindAsync<DBSignData>(Signing));
        // The signature is moved rather than copied, so the local row must be gone.
        Assert.Null(await stores.Local.Connection.FindAsync<DBSignData>(Signing));
        // The partner, which had no error of its own, is expected to get exactly one generated
        // error of type OtherJobInSigning. The failed job keeps only the error passed in.
        var partnerError = Assert.Single(await conflicts.QueryAsync<DBError>("SELECT * FROM DBError WHERE JobDetailID = ?", _partner));
        Assert.Equal((int)ErrorReasonType.OtherJobInSigning, partnerError.ReasonType);
        Assert.Equal("Quantity too high", Assert.Single(await conflicts.QueryAsync<DBError>("SELECT * FROM DBError WHERE JobDetailID = ?", _signed)).Description);
    }

    [Fact]
    public async Task AJobMovedBackToTheListLeavesItsErrorsBehind()
    {
        var stores = await WithWork();
        await stores.Work.MoveToConflicts(_other, new List<DBError> { new DBError { JobDetailID = _other, Description = "Not reachable" } });

        // Moving the job back must restore its card with the same JobHeaderID and leave no DBError
        // rows anywhere in the conflict store.
        await stores.Work.MoveToList(_other);

        Assert.Contains("Pier 9", (await stores.Work.GetToDoList()).Data.Select(t => t.AccountName));
        Assert.Empty((await stores.Work.GetConflictList()).Data);
        Assert.Empty(await stores.Conflicts.Connection.Table<DBError>().ToListAsync());
        Assert.Equal("H3", (await stores.Local.Connection.GetAsync<DBMainCard>(_other)).JobHeaderID);
    }

    [Fact]
    public async Task RemovingAConflictDropsItsSigningGroupWithAllThatIsStoredForIt()
    {
        var stores = await WithWork();
        await stores.Work.MoveToConflicts(_signed, new List<DBError> { new DBError { JobDetailID = _signed, Description = "Quantity too high" } });

        // After removal, the group's cards, hour lines, errors and signature must all be gone from
        // the conflict store.
        await stores.Work.RemoveFromConflicts(_signed, false);

        var conflicts = stores.Conflicts.Connection;
        Assert.Empty((await stores.Work.GetConflictList()).Data);
        Assert.Empty(await conflicts.Table<DBMainCard>().ToListAsync());
        Assert.Empty(await conflicts.Table<DBHourLine>().ToListAsync());
        Assert.Empty(await conflicts.Table<DBError>().ToListAsync());
        Assert.Null(await conflicts.FindAsync<DBSignData>(Signing));
    }

    [Fact]
    public async Task ASignedJobResolvedBackToTheListTakesItsSigningPartnerAndTheSignature()
    {
        var stores = await WithWork();
        // A null error list is accepted.
        await stores.Work.MoveToConflicts(_signed, null);

        await stores.Work.MoveToList(_signed);

        Assert.Empty((await stores.Work.GetConflictList()).Data);
        // Resolving the signed job also brings its partner's card and the shared signature back
        // into the local database.
        Assert.NotNull(await stores.Local.Connection.FindAsync<DBMainCard>(_partner));
        Assert.NotNull(await stores.Local.Connection.FindAsync<DBSignData>(Signing));
    }

    [Fact]
    public async Task RemovingAConflictDropsASigningGroupOfThreeJobs()
    {
        var stores = await WithWork();
        var third = Guid.NewGuid();
        // The third card carries Signing, but the DBSignData row still lists only two IDs. The
        // group is still expected to leave no card and no signature behind in the conflict store.
        await stores.Local.Connection.InsertAsync(new DBTodoItem { JobDetailID = third, AccountName = "Quay 3" });
        await stores.Local.Connection.InsertAsync(new DBMainCard { JobDetailID = third, JobHeaderID = "H4", SignIdentifier = Signing });
        await stores.Work.MoveToConflicts(_signed, null);

        await stores.Work.RemoveFromConflicts(_signed, false);

        Assert.Empty((await stores.Work.GetConflictList()).Data);
        Assert.Empty(await stores.Conflicts.Connection.Table<DBMainCard>().ToListAsync());
        Assert.Null(await stores.Conflicts.Connection.FindAsync<DBSignData>(Signing));
    }

    [Fact]
    public async Task OpenConflictsAreReportedAndKeepTheUserFromSwitchingEnvironment()
    {
        var stores = await FieldServiceStores.Create();
        // Replacing the global container is why this class shares the "IoC" collection. Code that
        // resolves these two interfaces from IoC.Container gets these stores.
        IoC.Container = new Container();
        IoC.Container.RegisterInstance<IConflictSqlDataSource>(stores.Conflicts);
        IoC.Container.RegisterInstance<IWorkRepository>(stores.Work);
        // With an empty conflict store, switching environment is allowed.
        Assert.True((await stores.Info.AllowSwitchEnvironment()).Allow);

        // A single to-do row written directly into the conflict database is enough to count as an
        // open conflict.
        await stores.Conflicts.Connection.InsertAsync(new DBTodoItem { JobDetailID = _other });

        var status = await stores.Work.CheckStatus();
        Assert.True(status.IsLocal);
        Assert.True(status.HasConflicts);
        var switching = await stores.Info.AllowSwitchEnvironment();
        Assert.False(switching.Allow);
        Assert.Equal("Conflicts found during last update.", switching.ErrorMessage);
    }
}
